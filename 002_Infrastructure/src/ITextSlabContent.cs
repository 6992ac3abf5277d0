namespace Infrastructure
{
    /// <summary>
    /// Content of a text button or tab: its label, its hover text and its key.
    /// </summary>
    public interface ITextSlabContent : IIdentifiable
    {
        string TextSlabText { get; }
        string TextSlabHover { get; }
    }
}
