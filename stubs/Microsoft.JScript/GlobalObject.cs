// Stands in for Microsoft.JScript's GlobalObject and ArrayConstructor: GlobalObject.Array.ConstructArray.
namespace Microsoft.JScript
{
    public class GlobalObject
    {
        private static readonly ArrayConstructor _array = new ArrayConstructor();

        public static ArrayConstructor Array
        {
            get { return _array; }
        }
    }

    public class ArrayConstructor
    {
        /// <summary>A script array holding the arguments as its elements.</summary>
        public ArrayObject ConstructArray(params object[] args)
        {
            return new ArrayObject(args);
        }
    }
}
