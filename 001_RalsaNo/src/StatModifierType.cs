/*
 * Stat modifier loaded from config. It records whether the modifier adds to a stat or scales it,
 * and turns a modifier instance's value into localized display text.
 */
using Infrastructure;

namespace RalsaNo
{
    public class StatModifierType : TypeBase
    {
        public StatFormulaType FormulaType { get; protected set; }
        
        public bool Boolean { get; protected set; }
        public bool Hidden { get; protected set; }


        protected override string TypeConfigKey => "statmodifiers";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();

            // Enum.Parse throws when the type string matches no StatFormulaType name, which stops
            // loading this entry.
            FormulaType =
                (StatFormulaType) System.Enum.Parse(typeof(StatFormulaType), Config.GetValue<string>("type"));
            Hidden = configEntity.GetValueOrDefault<bool>("hidden", false);
            Boolean = configEntity.GetValueOrDefault<bool>("boolean", false);
            // Hidden modifiers use the raw Key as their name, and GetStatText returns empty text
            // for them.
            Name = Hidden
                ? Key
                : $"{"modifiers.stats."}{Key}".GetText();
        }

        public string GetStatText(StatModifierInstance instance)
        {
            if (Hidden)
                return "";
            var formatTextKey = Boolean
                ? "modifiers.bool-format"
                : "modifiers.format";

            // Boolean stats show on for any value above 0, and off for 0 or below.
            var valueText = Boolean
                ? instance.value > 0 ? "modifiers.bool-on".GetText() : "modifiers.bool-off".GetText()
                : GetValueStr(instance.value);
            
            return TextUtils.GetTextWithSpecifier(instance.specifier, formatTextKey.GetText(Name, valueText));
        }

        /// <summary>
        /// For Additive, 1.5 gives "+1.5". Other formula types treat the value as a fraction: 0.25
        /// gives "+25%" and -0.1 gives "-10%". Zero also gets a plus sign.
        /// </summary>
        protected string GetValueStr(float value)
        {
            return (value >= 0 ? "+" : "") + (FormulaType == StatFormulaType.Additive
                ? value.ToString("0.##")
                : (value * 100).ToString("0.#") + "%");
        }
    }
}
