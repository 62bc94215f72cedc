using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.XPath;

namespace Activities.Desktop.Linux.Core
{
    /// <summary>
    /// A <see cref="XPathNavigator"/> implementation for the atspi services.
    /// Depends on AT-SPI2's xpath implementation, more info at: https://www.freedesktop.org/wiki/Accessibility/AT-SPI2/
    /// </summary>
    internal class DbusXpathNavigator : XPathNavigator
    {
        private const string NullObjectPath = "/org/a11y/atspi/null";
        private const int NoAttributeValue = -1;

        /// <summary>
        /// Enum.GetNames orders names by value, so each position here equals the ElementAttributes
        /// value. GetAttributeIndexFromName relies on that.
        /// </summary>
        private static readonly string[] _elementAttributeNames = Enum.GetNames<ElementAttributes>();

        private readonly IAccessible _rootElement;

        private IAccessible _currentElement;
        /// <summary>
        /// The parents walked down from the root, each with the index of the child taken. Siblings
        /// and parents are found through these, because an application's own reports can differ
        /// from its child lists (GTK gives some children another parent or index, or -1), and
        /// following those reports makes a search go round for ever.
        /// </summary>
        private ImmutableStack<(IAccessible Parent, int Index)> _path = ImmutableStack<(IAccessible Parent, int Index)>.Empty;
        /// <summary>
        /// -1 means the navigator is on the element itself. 0 to 2 select one of that element's
        /// attributes.
        /// </summary>
        private int _attributeIndex = NoAttributeValue;

        public DbusXpathNavigator(IAccessible rootElement)
        {
            _rootElement = rootElement;
            _currentElement = _rootElement;
        }

        public override string Name => LocalName;

        public override string NamespaceURI => string.Empty;

        public override XmlNameTable NameTable => throw new NotImplementedException();

        public override string Prefix => string.Empty;

        public override object UnderlyingObject => _currentElement;

        /// <summary>
        /// Elements always expose the three attributes. Attributes have none of their own.
        /// </summary>
        public override bool HasAttributes => !IsInAttribute;

        public override string BaseURI => string.Empty;

        public override bool IsEmptyElement => false;

        // While in attribute state, break down and return attribute properties manually, othrwise return the name of the current element.
        public override string Value
        {
            get
            {
                // This blocks on the bus call because the XPathNavigator API is synchronous. Every
                // move and read below does the same.
                return IsInAttribute
                    ? GetAttributeValue().GetAwaiter().GetResult()
                    : _currentElement.GetNameAsync().GetAwaiter().GetResult();
            }
        }

        // While in attribute state, attribute names should be returned as it is. Otherwise the role name should be returned.
        public override string LocalName
        {
            get
            {
                return IsInAttribute
                    ? GetAttributeName()
                    : _currentElement.GetRoleNameAsync().GetAwaiter().GetResult().Replace(' ', '_');
            }
        }

        public override XPathNodeType NodeType
        {
            get
            {
                if (IsInAttribute)
                {
                    return XPathNodeType.Attribute;
                }

                // Only the element the navigator was created with counts as the root, whatever its
                // place in the real tree.
                if (_currentElement.Equals(_rootElement))
                {
                    return XPathNodeType.Root;
                }

                return XPathNodeType.Element;
            }
        }

        private bool IsInAttribute => _attributeIndex != NoAttributeValue;

        public override XPathNavigator Clone()
        {
            // The clone refers to the same accessible objects and keeps the attribute position, so
            // XPath evaluation can branch from here.
            return new DbusXpathNavigator(_rootElement)
            {
                _currentElement = _currentElement,
                _attributeIndex = _attributeIndex,
                _path = _path,
            };
        }

        public async Task<XPathNavigator> SelectSingleNodeAsync(string xpath)
        {
            // Task.Run keeps the navigator's blocking bus waits off the caller's thread.
            return await Task.Run(() => SelectSingleNode(xpath));
        }

        public async Task<XPathNodeIterator> SelectAsync(string xpath)
        {
            return await Task.Run(() => Select(xpath));
        }

        public override bool IsSamePosition(XPathNavigator other)
        {
            // Navigators over different roots never compare as the same position, even on the same
            // element.
            return other is DbusXpathNavigator myNavigator
                && _rootElement.Equals(myNavigator._rootElement)
              && _currentElement.Equals(myNavigator._currentElement)
              && _attributeIndex == myNavigator._attributeIndex;
        }

        public override bool MoveTo(XPathNavigator? other)
        {
            if (other is not DbusXpathNavigator myNavigator || !_rootElement.Equals(myNavigator._rootElement))
            {
                return false;
            }

            _currentElement = myNavigator._currentElement;
            _attributeIndex = myNavigator._attributeIndex;
            _path = myNavigator._path;
            return true;
        }

        public override bool MoveToFirstAttribute()
        {
            if (IsInAttribute)
            {
                return false;
            }

            _attributeIndex = 0;
            return true;
        }

        public override string GetAttribute(string localName, string namespaceURI)
        {
            if (IsInAttribute)
            {
                return string.Empty;
            }

            // Enum.TryParse matches names case-sensitively, so "name" is not found.
            var attributeIndex = GetAttributeIndexFromName(localName);
            if (attributeIndex == NoAttributeValue)
            {
                return string.Empty;
            }

            // The index is set only for the value read and is restored in finally, so the
            // navigator stays in element state even if the bus call throws.
            _attributeIndex = attributeIndex;
            try
            {
                return GetAttributeValue().GetAwaiter().GetResult();
            }
            finally
            {
                _attributeIndex = NoAttributeValue;
            }
        }

        public override bool MoveToAttribute(string localName, string namespaceUri)
        {
            if (IsInAttribute)
            {
                return false;
            }

            var attributeIndex = GetAttributeIndexFromName(localName);
            if (attributeIndex == NoAttributeValue)
            {
                return false;
            }

            _attributeIndex = attributeIndex;
            return true;
        }

        // Move to the first child of the current Xpath element.
        public override bool MoveToFirstChild()
        {
            // Going forward, there are no attributes to element atributes.
            if (IsInAttribute)
            {
                return false;
            }

            // There are no children to this element.
            var childrenCount = _currentElement.GetChildCountAsync().GetAwaiter().GetResult();
            if (childrenCount == 0)
            {
                return false;
            }

            // If this point was reached, the element should have a first child.
            var firstChildPath = _currentElement.GetChildAtIndexAsync(0).GetAwaiter().GetResult();
            // This guards against the null object path even after a nonzero count.
            if (firstChildPath.Item2 == NullObjectPath)
            {
                return false;
            }

            // A child at this position exist, move to it.
            _path = _path.Push((_currentElement, 0));
            _currentElement = _currentElement.Service.CreateAccessible(firstChildPath.Item2);
            return true;
        }

        public override bool MoveToId(string id)
        {
            return false;
        }

        public override bool MoveToPrevious()
        {
            if (IsInAttribute || _path.IsEmpty)
            {
                return false;
            }

            var (parent, currentElementIndex) = _path.Peek();
            if (currentElementIndex == 0)
            {
                // Make sure to not loop back to the last child satisfying the last node in nodeset.
                return false;
            }

            // Siblings are reached through the parent by index.
            var previousSiblingPath = parent.GetChildAtIndexAsync(currentElementIndex - 1).GetAwaiter().GetResult();
            if (previousSiblingPath.Item2 == NullObjectPath)
            {
                return false;
            }

            _currentElement = _currentElement.Service.CreateAccessible(previousSiblingPath.Item2);
            _path = _path.Pop().Push((parent, currentElementIndex - 1));
            return true;
        }

        public override bool MoveToNext()
        {
            if (IsInAttribute || _path.IsEmpty)
            {
                return false;
            }

            var (parent, currentElementIndex) = _path.Peek();

            // The end of the sibling list is detected only by the null object path coming back for
            // index + 1.
            var nextSiblingPath = parent.GetChildAtIndexAsync(currentElementIndex + 1).GetAwaiter().GetResult();
            if (nextSiblingPath.Item2 == NullObjectPath)
            {
                return false;
            }

            _currentElement = _currentElement.Service.CreateAccessible(nextSiblingPath.Item2);
            _path = _path.Pop().Push((parent, currentElementIndex + 1));
            return true;
        }

        public override bool MoveToNextAttribute()
        {
            // Movement stops at Index, the last of the three attributes. Outside attribute state
            // there is nothing to move to.
            if ((_attributeIndex >= (_elementAttributeNames.Length - 1)) || !IsInAttribute)
            {
                return false;
            }

            _attributeIndex++;
            return true;
        }

        public override bool MoveToFirstNamespace(XPathNamespaceScope namespaceScope)
        {
            throw new NotImplementedException();
        }

        public override bool MoveToNextNamespace(XPathNamespaceScope namespaceScope)
        {
            throw new NotImplementedException();
        }

        public override void MoveToRoot()
        {
            // Attribute state is cleared as well, so the root is always in element state.
            _attributeIndex = NoAttributeValue;
            _currentElement = _rootElement;
            _path = ImmutableStack<(IAccessible Parent, int Index)>.Empty;
        }

        public override bool MoveToParent()
        {
            // In attribute state move back to element state.
            if (IsInAttribute)
            {
                _attributeIndex = NoAttributeValue;
                return true;
            }

            // Already at the root element.
            if (_currentElement.Equals(_rootElement) || _path.IsEmpty)
            {
                return false;
            }

            _currentElement = _path.Peek().Parent;
            _path = _path.Pop();
            return true;
        }

        private string GetAttributeName()
            => _elementAttributeNames[_attributeIndex] ?? throw new InvalidOperationException(nameof(_attributeIndex));

        // Try to find the attribute index by its name.
        private int GetAttributeIndexFromName(string attributeName)
        {
            if (Enum.TryParse<ElementAttributes>(attributeName, out var attrValue))
            {
                return (int)attrValue;
            }

            return NoAttributeValue;
        }

        // Get the attribute value according to its index.
        private async Task<string> GetAttributeValue()
        {
            // Index is returned as a decimal string, so @Index='2' compares equal to the builder's
            // output.
            return (ElementAttributes)_attributeIndex switch
            {
                ElementAttributes.Name => await _currentElement.GetNameAsync().ConfigureAwait(false),
                ElementAttributes.AccessibleId => await _currentElement.GetAccessibleIdAsync().ConfigureAwait(false),
                ElementAttributes.Index => (await _currentElement.GetIndexInParentAsync().ConfigureAwait(false)).ToString(),
                _ => throw new InvalidOperationException(),
            };
        }

        /// <summary>
        /// The attributes and their index.
        /// </summary>
        private enum ElementAttributes
        {
            /// <summary>
            /// These values are array positions in _elementAttributeNames. Keep them starting at 0
            /// and contiguous, in this order.
            /// </summary>
            Name = 0,
            AccessibleId = 1,
            Index = 2,
        }
    }
}
