/*
 * Research cell data: the research held and its horizontal connector flags.
 */
namespace RalsaNo
{
    public class ResearchGraphDataNode
    {
        public ResearchType research;
        public bool isHorizontalConnection;
        public bool isHorizontalActive;
    }
}
