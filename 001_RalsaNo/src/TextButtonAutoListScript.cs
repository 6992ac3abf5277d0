/*
 * Text button list that always loads TextButtonSlabPrefab from Prefabs/UI/Slabs, ignoring any
 * getPrefabForItem delegate.
 */
using Infrastructure;

namespace RalsaNo {
    public class TextButtonAutoListScript : DelegateAutoListScript<ITextSlabContent, TextButtonSlabScript> {
        protected override TextButtonSlabScript GetPrefabForItem(ITextSlabContent item) {
            return ResourceLoader<TextButtonSlabScript>.GetResource("Prefabs/UI/Slabs", "TextButtonSlabPrefab");
        }
    }
}
