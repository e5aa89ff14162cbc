namespace WCCoreIndex
{
    /// <summary>
    /// The index keys of one name, one per index scheme (address-book tabs).
    /// </summary>
    public class WWIndex
    {
        public string English { get; set; }
        public string Stroke { get; set; }
        public string Zuyin { get; set; }
        public string Hanpin { get; set; }
        public string Hiragana { get; set; }
        public string HangulJamo { get; set; }
    }
}
