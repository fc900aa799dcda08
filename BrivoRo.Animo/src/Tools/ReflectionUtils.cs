/*
 * Finds every type in an assembly that is assignable to a base type and carries a given attribute,
 * and creates one instance of each through its parameterless constructor.
 */
using System;
using System.Linq;
using System.Reflection;

namespace BrivoRo.Animo.Tools
{
    public class ReflectionUtils
    {
        internal static TBaseType[] InstantiateAllClasses<TBaseType>(Assembly assembly, Type attributeType)
        {
            Type baseType = typeof(TBaseType);

            var classTypes = assembly
                .GetTypes()
                .Where(baseType.IsAssignableFrom)
                .Where(it => it.GetCustomAttribute(attributeType) != null)
                .ToList();
            
            foreach (var c in classTypes)
            {
                // Abstract matches, interfaces included, cannot be instantiated, so the whole call
                // fails before any instance is created.
                if (c.IsAbstract)
                {
                    throw new Exception("Can not register abstract " + baseType.Name + " class: " + c.FullName);
                }
            }

            var instances = classTypes.Select(Activator.CreateInstance).Cast<TBaseType>().ToArray();

            return instances;
        }
    }
}
