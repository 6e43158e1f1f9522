/*
 * Scans already loaded assemblies whose name starts with prefix for concrete classes that are not
 * generic definitions and that implement interfaceType; an open generic such as IEntity<> matches
 * a class implementing any closed form, like IEntity<int>.
 */
namespace ELROLIN.Core
{
    public static class AssemblyHelper
    {
        /// <summary>
        /// 获取已加载程序集（名称以prefix开头）中实现interfaceType的具体类，interfaceType可为开放泛型
        /// </summary>
        public static IEnumerable<Type> GetImplInterfaceTypes(string prefix, Type interfaceType)
        {
            // Assemblies not yet loaded when this runs are not searched.
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetName().Name?.StartsWith(prefix) == true)
                .SelectMany(a => a.GetTypes())
                .Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition)
                .Where(t => interfaceType.IsGenericTypeDefinition
                    ? t.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == interfaceType)
                    : interfaceType.IsAssignableFrom(t));
        }
    }
}
