namespace DSP.Controls.Themes
{
    /// <summary>
    /// The object the strings dictionaries keep under the key Global: XAML binds Lang.Save and
    /// Lang.Load on it, and each dictionary fills Lang with the texts of its language.
    /// </summary>
    public class GlobalText
    {
        public LangText Lang { get; set; }
    }

    /// <summary>
    /// Texts of one language for the Global binding.
    /// </summary>
    public class LangText
    {
        public string Save { get; set; }
        public string Load { get; set; }
    }
}
