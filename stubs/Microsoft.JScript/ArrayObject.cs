// Stands in for Microsoft.JScript's ArrayObject: a script array, its elements read through length and the index.
namespace Microsoft.JScript
{
    public class ArrayObject
    {
        private readonly object[] _elements;

        internal ArrayObject(object[] elements)
        {
            _elements = (object[])elements.Clone();
        }

        public int length
        {
            get { return _elements.Length; }
        }

        public object this[int index]
        {
            get { return _elements[index]; }
        }
    }
}
