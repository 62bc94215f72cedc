using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using VALVINOR.Core;
using VALVINOR.XPath.Enums;

namespace VALVINOR.XPath
{
    /// <summary>
    /// An element path edited as nodes and attributes, with an optional screenshot of the element.
    /// XPath renders the enabled parts; a disabled node is skipped with a descendant step (//).
    /// </summary>
    [DataContract]
    public partial class XPathSettings : PropertyChangedCatcher
    {
        private ObservableCollection<XPathNode> _nodes;
        private string? _screenShotBase64;

        public XPathSettings()
        {
            Nodes = new ObservableCollection<XPathNode>();
        }

        public XPathSettings(IEnumerable<XPathNode> nodes)
        {
            Nodes = new ObservableCollection<XPathNode>(nodes);
        }

        [DataMember]
        public ObservableCollection<XPathNode> Nodes
        {
            get => _nodes;
            set
            {
                if (_nodes != null)
                {
                    _nodes.CollectionChanged -= OnNodesChanged;
                    foreach (var node in _nodes)
                        node.PropertyChanged -= OnNodeChanged;
                }

                _nodes = value ?? new ObservableCollection<XPathNode>();
                _nodes.CollectionChanged += OnNodesChanged;
                foreach (var node in _nodes)
                    node.PropertyChanged += OnNodeChanged;

                RaisePropertyChanged();
                RaisePropertyChanged(nameof(XPath));
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public string? ScreenShotBase64
        {
            get => _screenShotBase64;
            private set => SetProperty(ref _screenShotBase64, value);
        }

        public void SetScreenShotBase64(string? screenShotBase64) => ScreenShotBase64 = screenShotBase64;

        public string XPath
        {
            get
            {
                var sb = new StringBuilder();
                var skipped = false;
                foreach (var node in Nodes)
                {
                    if (!node.IsEnabled)
                    {
                        skipped = true;
                        continue;
                    }

                    sb.Append(skipped ? "//" : "/").Append(node.XPath);
                    skipped = false;
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// The attributes of enabled nodes whose value is C# code to compute before searching.
        /// </summary>
        public IEnumerable<XPathAttribute> ExpressionAttributes =>
            Nodes.Where(node => node.IsEnabled).SelectMany(node => node.Attributes).Where(attribute => attribute.IsCSharpExpression);

        public XPathSettings Clone() =>
            new(Nodes.Select(node => node.Clone())) { ScreenShotBase64 = ScreenShotBase64 };

        public override string ToString() => XPath;

        /// <summary>
        /// Parses an absolute path such as /app[@Name='a']/button[@Index='2' and contains(@Text,'x')].
        /// Gives null and the reason when the text is not such a path.
        /// </summary>
        public static XPathSettings? TryParse(string? xpath, out string? error)
        {
            error = null;
            var nodes = new List<XPathNode>();
            var text = xpath?.Trim() ?? string.Empty;
            var i = 0;

            if (text.Length == 0)
            {
                error = "The XPath is empty.";
                return null;
            }

            while (i < text.Length)
            {
                if (text[i] != '/')
                {
                    error = $"'/' expected at position {i}.";
                    return null;
                }

                i++;
                var nameStart = i;
                while (i < text.Length && text[i] != '/' && text[i] != '[')
                    i++;

                var name = text[nameStart..i].Trim();
                if (name.Length == 0)
                {
                    error = $"An element name is expected at position {nameStart}.";
                    return null;
                }

                var attributes = new List<XPathAttribute>();
                while (i < text.Length && text[i] == '[')
                {
                    var close = FindOutsideQuotes(text, i + 1, "]");
                    if (close < 0)
                    {
                        error = $"The predicate at position {i} is not closed.";
                        return null;
                    }

                    foreach (var term in SplitTerms(text[(i + 1)..close]))
                    {
                        var attribute = ParseTerm(term);
                        if (attribute is null)
                        {
                            error = $"Unsupported predicate '{term}'.";
                            return null;
                        }

                        attributes.Add(attribute);
                    }

                    i = close + 1;
                }

                nodes.Add(new XPathNode(name, attributes));
            }

            return new XPathSettings(nodes);
        }

        private static int FindOutsideQuotes(string text, int start, string token)
        {
            char? quote = null;
            for (var i = start; i < text.Length; i++)
            {
                var c = text[i];
                if (quote is null && (c == '\'' || c == '"'))
                    quote = c;
                else if (quote == c)
                    quote = null;
                else if (quote is null && string.CompareOrdinal(text, i, token, 0, token.Length) == 0)
                    return i;
            }

            return -1;
        }

        private static IEnumerable<string> SplitTerms(string predicate)
        {
            var start = 0;
            int index;
            while ((index = FindOutsideQuotes(predicate, start, " and ")) >= 0)
            {
                yield return predicate[start..index].Trim();
                start = index + " and ".Length;
            }

            yield return predicate[start..].Trim();
        }

        private static XPathAttribute? ParseTerm(string term)
        {
            var match = CompareRegex().Match(term);
            if (match.Success)
            {
                return new XPathAttribute(match.Groups["name"].Value, match.Groups["value"].Value,
                    match.Groups["op"].Value == "!=" ? XPathAttributeOperator.NotEqual : XPathAttributeOperator.Equal);
            }

            match = FunctionRegex().Match(term);
            if (match.Success)
            {
                return new XPathAttribute(match.Groups["name"].Value, match.Groups["value"].Value,
                    match.Groups["function"].Value == "contains" ? XPathAttributeOperator.Contains : XPathAttributeOperator.StartsWith);
            }

            return null;
        }

        private void OnNodesChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (XPathNode node in e.OldItems ?? Array.Empty<XPathNode>())
                node.PropertyChanged -= OnNodeChanged;
            foreach (XPathNode node in e.NewItems ?? Array.Empty<XPathNode>())
                node.PropertyChanged += OnNodeChanged;
            RaisePropertyChanged(nameof(XPath));
        }

        private void OnNodeChanged(object? sender, PropertyChangedEventArgs e) => RaisePropertyChanged(nameof(XPath));

        [GeneratedRegex("""^@(?<name>[^\s=!]+)\s*(?<op>!=|=)\s*(?<q>['"])(?<value>.*)\k<q>$""")]
        private static partial Regex CompareRegex();

        [GeneratedRegex("""^(?<function>contains|starts-with)\(\s*@(?<name>[^\s,]+)\s*,\s*(?<q>['"])(?<value>.*)\k<q>\s*\)$""")]
        private static partial Regex FunctionRegex();
    }
}
