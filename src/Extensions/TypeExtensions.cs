using System.Reflection;

namespace GALMEZA.Extensions
{
    public static class TypeExtensions
    {
        /// <summary>
        /// Creates an instance of the type through its public constructor with the given parameter types;
        /// an exception the constructor throws comes out as it is.
        /// </summary>
        public static object? GetObject(this Type type, Type[] paramTypes, object[] args)
        {
            var constructor = type.GetConstructor(paramTypes) ??
                throw new MissingMethodException($"Type {type.Name} has no public constructor taking ({string.Join(", ", paramTypes.Select(t => t.Name))}).");

            return constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }
}
