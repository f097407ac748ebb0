namespace F2ExtensionGenerator.Base.Specification
{
    /// <summary>
    /// The page shown after submission: an existing view, or the default one with a title.
    /// </summary>
    public class ThanksPage
    {
        public class ExistingViewType
        {
            public string PageName { get; private set; }

            public ExistingViewType(string pageName)
            {
                PageName = pageName;
            }
        }

        public ExistingViewType ExistingView { get; private set; }
        public string PageTitle { get; private set; }

        public ThanksPage() { }

        public ThanksPage(ExistingViewType existingView, string pageTitle)
        {
            ExistingView = existingView;
            PageTitle = pageTitle;
        }
    }
}
