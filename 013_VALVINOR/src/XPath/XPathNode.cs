using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.Serialization;
using VALVINOR.Core;

namespace VALVINOR.XPath
{
    /// <summary>
    /// One step of an XPath: an element name and its attribute predicates. XPath is re-raised
    /// whenever the name or an attribute changes.
    /// </summary>
    [DataContract]
    public class XPathNode : PropertyChangedCatcher
    {
        private string _name;
        private bool _isEnabled = true;
        private ObservableCollection<XPathAttribute> _attributes;

        public XPathNode()
        {
            Attributes = new ObservableCollection<XPathAttribute>();
        }

        public XPathNode(string name, IEnumerable<XPathAttribute> attributes)
        {
            _name = name;
            Attributes = new ObservableCollection<XPathAttribute>(attributes);
        }

        [DataMember]
        public string Name
        {
            get => _name;
            set
            {
                if (SetProperty(ref _name, value))
                    RaisePropertyChanged(nameof(XPath));
            }
        }

        [DataMember]
        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        [DataMember]
        public ObservableCollection<XPathAttribute> Attributes
        {
            get => _attributes;
            set
            {
                if (_attributes != null)
                {
                    _attributes.CollectionChanged -= OnAttributesChanged;
                    foreach (var attribute in _attributes)
                        attribute.PropertyChanged -= OnAttributeChanged;
                }

                _attributes = value ?? new ObservableCollection<XPathAttribute>();
                _attributes.CollectionChanged += OnAttributesChanged;
                foreach (var attribute in _attributes)
                    attribute.PropertyChanged += OnAttributeChanged;

                RaisePropertyChanged();
                RaisePropertyChanged(nameof(XPath));
            }
        }

        /// <summary>
        /// The node text, e.g. button[@Name='OK' and @Index='2']; disabled attributes are left out.
        /// </summary>
        public string XPath
        {
            get
            {
                var predicates = Attributes.Where(attribute => attribute.IsEnabled).Select(attribute => attribute.ToString()).ToList();
                return predicates.Count == 0 ? Name : $"{Name}[{string.Join(" and ", predicates)}]";
            }
        }

        public XPathNode Clone() =>
            new(Name, Attributes.Select(attribute => attribute.Clone())) { IsEnabled = IsEnabled };

        private void OnAttributesChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (XPathAttribute attribute in e.OldItems ?? Array.Empty<XPathAttribute>())
                attribute.PropertyChanged -= OnAttributeChanged;
            foreach (XPathAttribute attribute in e.NewItems ?? Array.Empty<XPathAttribute>())
                attribute.PropertyChanged += OnAttributeChanged;
            RaisePropertyChanged(nameof(XPath));
        }

        private void OnAttributeChanged(object? sender, PropertyChangedEventArgs e) => RaisePropertyChanged(nameof(XPath));
    }
}
