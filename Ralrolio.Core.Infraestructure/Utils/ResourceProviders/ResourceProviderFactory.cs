using System.Resources;

namespace Ralrolio.Core.Infraestructure.Utils.ResourceProviders
{
    /// <summary>
    /// Textos de la aplicación, por etiqueta, desde los recursos Labels de este ensamblado.
    /// </summary>
    public static class ResourceProviderFactory
    {
        private static readonly ResourceManager Labels = new ResourceManager(typeof(ResourceProviderFactory).Namespace + ".Labels", typeof(ResourceProviderFactory).Assembly);

        /// <summary>
        /// Una etiqueta sin texto en los recursos, null o vacía se devuelve tal cual.
        /// </summary>
        public static string TranslateLabel(string label)
        {
            if (string.IsNullOrEmpty(label)) return label;

            return Labels.GetString(label) ?? label;
        }
    }
}
