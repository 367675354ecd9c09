// Stand-in for the host framework's PropertyPath: the member names leading to a (nested) field or property.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.Dfir
{
    public sealed class PropertyPath : IEnumerable<PropertyPathElement>, IEquatable<PropertyPath>
    {
        private readonly PropertyPathElement[] _elements;

        public PropertyPath(string memberName)
            : this(new[] { memberName })
        {
        }

        public PropertyPath(IEnumerable<string> memberNames)
        {
            _elements = memberNames.Select(n => new PropertyPathElement(n)).ToArray();
        }

        public static implicit operator PropertyPath(string[] memberNames) => new PropertyPath(memberNames);

        public static implicit operator PropertyPath(string memberName) => new PropertyPath(memberName);

        public IEnumerable<string> MemberNames => _elements.Select(e => e.MemberName);

        public bool Equals(PropertyPath other) => other != null && MemberNames.SequenceEqual(other.MemberNames);

        public override bool Equals(object obj) => Equals(obj as PropertyPath);

        public override int GetHashCode() => string.Join(".", MemberNames).GetHashCode();

        public IEnumerator<PropertyPathElement> GetEnumerator() => ((IEnumerable<PropertyPathElement>)_elements).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => string.Join(".", MemberNames);
    }
}
