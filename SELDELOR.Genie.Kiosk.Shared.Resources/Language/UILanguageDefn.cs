using System.Collections.Generic;
using System.Xml;

namespace SELDELOR.Genie.Kiosk.Shared.Resources.Language
{
    /// <summary>
    /// Class defining language strings and the IsRightToLeft boolean.
    /// </summary>
    public class UILanguageDefn
    {
        #region Variables

        private readonly Dictionary<string, string> _uiText;
        private int _headingFontSize;
        private int _minFontSize;
        private int _regFontSize;
        /// <summary>
        /// Static, so every instance shares it. Only LoadLanguageNames fills it.
        /// </summary>
        private static readonly Dictionary<string, string> LanguageDisplayNames;

        #endregion Variables

        static UILanguageDefn()
        {
            LanguageDisplayNames = new Dictionary<string, string>();
            AllSupportedLanguageCodes = new List<string>();
        } 

        #region Constructors

        /// <summary>
        /// Starts with the default font sizes and left-to-right until LoadLanguageData runs.
        /// </summary>
        public UILanguageDefn()
        {
            _uiText = new Dictionary<string, string>();
            IsRightToLeft = false;
            _regFontSize = DefaultRegFontSize;
            _minFontSize = DefaultMinFontSize;
            _headingFontSize = DefaultHeadingFontSize;
            IsLoaded = false;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Returns the name of the language given the code - if the code is not
        /// known, empty string is returned.
        /// </summary>
        public static string GetLanguageName(string queriedLanguageCode)
        {
            // A null code throws ArgumentNullException from the dictionary lookup.
            if (LanguageDisplayNames.ContainsKey(queriedLanguageCode))
                return LanguageDisplayNames[queriedLanguageCode];
            return "";
        }

        /// <summary>
        /// Get the text string that corresponds to the supplied key -
        /// if there is no corresponding string, empty string is returned.
        /// </summary>
        public string GetTextValue(string key)
        {
            // A null key throws ArgumentNullException. Empty keys are never stored, so "" always
            // gives "".
            if (_uiText.ContainsKey(key))
                return _uiText[key];
            return "";
        }

        /// <summary>
        /// Register a language as one that is supported.
        /// </summary>
        public static void RegisterSupportedLanguage(string languageCode)
        {
            // Duplicates are not checked. Registering a code twice makes LoadLanguageNames throw
            // if the XML names that code. Codes registered later get no name until
            // LoadLanguageNames runs again.
            AllSupportedLanguageCodes.Add(languageCode);
        }

        /// <summary>
        /// Load all language names from the XML defn.
        /// </summary>
        public static void LoadLanguageNames(XmlElement titles)
        {
            // Parses into a local map first, so a duplicate code (which throws on Add) leaves the
            // current names untouched.
            var pairs = new Dictionary<string, string>();
            var nodes = titles.ChildNodes;
            foreach (XmlNode node in nodes)
            {
                // Non-element children such as text or comments have no Attributes and are
                // skipped.
                var xmlAttribute = node.Attributes?["code"];
                if(xmlAttribute != null && !string.IsNullOrEmpty(xmlAttribute.Value))
                    pairs.Add(xmlAttribute.Value, node.InnerText);
            }

            LanguageDisplayNames.Clear();
            // Only registered codes keep a name. XML entries for other codes are dropped.
            foreach (var languageCode in AllSupportedLanguageCodes)
            {
                if (pairs.ContainsKey(languageCode)) 
                    LanguageDisplayNames.Add(languageCode, pairs[languageCode]);
            }
        }

        /// <summary>
        /// Load the UI text from the XML element.
        /// </summary>
        public void LoadLanguageData(XmlElement languageData)
        {
            // Paths starting with // search the whole document that owns languageData, not just
            // its subtree.
            const string uiTextXPath = "//UIText/Entry";
            const string isRTLSearchPath = "//IsRtl";
            const string minSearchPath = "//MinFontSize";
            const string regSearchPath = "//RegFontSize";
            const string headSearchPath = "//HeadingFontSize";

            var entries = languageData.SelectNodes(uiTextXPath);
            // A duplicate key throws on Add and leaves the text only partly loaded.
            _uiText.Clear();
            if (entries != null)
                foreach (XmlNode node in entries)
                {
                    var xmlAttribute = node.Attributes?["key"];
                    if(xmlAttribute != null && !string.IsNullOrEmpty(xmlAttribute.Value))
                        _uiText.Add(xmlAttribute.Value, node.InnerText);
                }

            var isRtlNode = languageData.SelectSingleNode(isRTLSearchPath);
            // Could be it's not defined, which is allowed for compatibility with older defns, and
            // reads as left to right.
            IsRightToLeft = isRtlNode != null && isRtlNode.InnerText != "0";
            
            var minNode = languageData.SelectSingleNode(minSearchPath);
            if (minNode != null)
                if (!int.TryParse(minNode.InnerText, out _minFontSize))
                    _minFontSize = DefaultMinFontSize;

            var regNode = languageData.SelectSingleNode(regSearchPath);
            if (regNode != null)
                if (!int.TryParse(regNode.InnerText, out _regFontSize))
                    _regFontSize = DefaultRegFontSize;

            var headNode = languageData.SelectSingleNode(headSearchPath);
            if (headNode != null)
                if (!int.TryParse(headNode.InnerText, out _headingFontSize))
                    _headingFontSize = DefaultHeadingFontSize;

            // Set even when no entries or sizes were found.
            IsLoaded = true;
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// The list of all supported languages as defined by the <see cref="RegisterSupportedLanguage"/>
        /// </summary>
        public static List<string> AllSupportedLanguageCodes { get; }

        public int MinFontSize => _minFontSize;

        public const int DefaultRegFontSize = 65;
        public int RegFontSize => _regFontSize;

        public const int DefaultMinFontSize = 45;
        public int HeadingFontSize => _headingFontSize;

        public const int DefaultHeadingFontSize = 75;

        internal bool IsLoaded { get; private set; }

        public bool IsRightToLeft { get; private set; }
        #endregion Properties
    }
}
