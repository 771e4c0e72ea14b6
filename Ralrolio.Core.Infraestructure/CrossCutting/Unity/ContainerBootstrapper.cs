using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ralrolio.Core.Domain;
using Ralrolio.Core.Infraestructure.CrossCutting.Dependency;
using Ralrolio.Core.Infraestructure.CrossCutting.Scope;
using Unity;
using Unity.Lifetime;

namespace Ralrolio.Core.Infraestructure.CrossCutting.Unity
{
    /// <summary>
    /// Contenedor de la aplicación. Al crearse registra el adaptador de tipos y, por convención, cada
    /// clase pública concreta de los ensamblados Ralrolio cargados que implementa ITransientDependency
    /// o ILifetimeDependency, bajo sus interfaces que no son marcas. El llamador registra su
    /// IRepositoryFactory (y lo que sus servicios necesiten) antes de resolverlos.
    /// </summary>
    public static class ContainerBootstrapper
    {
        private const string AssemblyPrefix = "Ralrolio";

        private static readonly Type[] Markers = { typeof(ITransientDependency), typeof(ILifetimeDependency), typeof(IDbContextScoped) };

        private static readonly Lazy<IUnityContainer> container = new Lazy<IUnityContainer>(Build);

        public static IUnityContainer Container
        {
            get { return container.Value; }
        }

        /// <summary>
        /// Da null (el valor por defecto) para un tipo que no está registrado.
        /// </summary>
        public static T Resolve<T>()
        {
            return Container.IsRegistered<T>() ? Container.Resolve<T>() : default(T);
        }

        private static IUnityContainer Build()
        {
            var result = new UnityContainer();
            result.RegisterInstance<ITypeAdapter>(new AutoMapperTypeAdapter());

            var dependencies = RalrolioTypes().Where(x => x.IsClass && x.IsVisible && !x.IsAbstract && !x.ContainsGenericParameters
                && Markers.Take(2).Any(marker => marker.IsAssignableFrom(x)));
            foreach (var type in dependencies)
            {
                foreach (var contract in type.GetInterfaces().Except(Markers))
                {
                    if (typeof(ILifetimeDependency).IsAssignableFrom(type))
                        result.RegisterType(contract, type, new ContainerControlledLifetimeManager());
                    else
                        result.RegisterType(contract, type);
                }
            }

            return result;
        }

        /// <summary>
        /// Los tipos de los ensamblados Ralrolio cargados y de los ensamblados Ralrolio a los que
        /// estos hacen referencia.
        /// </summary>
        internal static IEnumerable<Type> RalrolioTypes()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(x => x.GetName().Name.StartsWith(AssemblyPrefix)).ToList();
            var references = assemblies.SelectMany(x => x.GetReferencedAssemblies()).Where(x => x.Name.StartsWith(AssemblyPrefix)).ToList();
            foreach (var reference in references.Where(x => assemblies.All(loaded => loaded.GetName().Name != x.Name)))
            {
                assemblies.Add(Assembly.Load(reference));
            }

            return assemblies.Distinct().SelectMany(x => x.GetTypes());
        }
    }
}
