using Ralrolio.Core.Infraestructure.CrossCutting.Logging;
using Ralrolio.Core.Infraestructure.Utils;
using Ralrolio.Core.Infraestructure.Utils.ResourceProviders;
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;


namespace Ralrolio.Core.Application.Helpers
{
    public class SecureWebClient : WebClient
    {
        ///<value>
        ///Número de serie del certificado a usar
        ///</value>
        public String NumSerieCertificado { get; set; }

        /// <summary>
        /// Each request carries the certificate with NumSerieCertificado from the current user's
        /// personal store.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            var httpRequest = request as HttpWebRequest;
            if (httpRequest != null && !String.IsNullOrEmpty(NumSerieCertificado))
            {
                var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                httpRequest.ClientCertificates.AddRange(store.Certificates.Find(X509FindType.FindBySerialNumber, NumSerieCertificado, false));
                store.Close();
            }
            return request;
        }

        /// <summary>
        /// Searches the current user's personal store by subject name, keeping only certificates
        /// valid with a chain.
        /// </summary>
        public X509Certificate ObtenerCertificado(String nifCif)
        {
            // Get the current user's certificate store.
            // The store is opened but never closed here.
            X509Store st;
            st = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            st.Open(OpenFlags.ReadOnly);

            X509Certificate2 certificado = null;

            // Find all certificates matching the subject name.
            X509Certificate2Collection certs = st.Certificates.Find(X509FindType.FindBySubjectName, nifCif, true);

            // No match is an error; the message includes the tax ID searched.
            if (certs.Count == 0)
            {
                throw new Exception(StringExtensions.Format(ResourceProviderFactory.TranslateLabel("NoEncontradoCertificadoValidoNIFCIF"), nifCif));
            }

            foreach (X509Certificate2 cert in certs)
            {
                LoggerManager.GetLogger<SecureWebClient>().Info(StringExtensions.Format(ResourceProviderFactory.TranslateLabel("CertificadoEncontrado"), cert.Subject));
            }

            // Several matches open a Windows picker dialog, so this must run where UI is allowed.
            if (certs.Count > 1)
            {
                String msg = StringExtensions.Format(ResourceProviderFactory.TranslateLabel("VariosCertificadosNIF"), nifCif);

                X509Certificate2Collection foundCerts = X509Certificate2UI.SelectFromCollection(certs, ResourceProviderFactory.TranslateLabel("SeguridadWindows"), msg, X509SelectionFlag.SingleSelection);
                if (foundCerts.Count > 0)
                {
                    certificado = foundCerts[0];
                }
                else
                {
                    // On cancel no certificate is chosen and null is returned.
                    LoggerManager.GetLogger<SecureWebClient>().Info(ResourceProviderFactory.TranslateLabel("SeleccionCertificadoCancelada"));
                }
            }
            else
            {
                certificado = certs[0];
            }

            // The subject is empty when the selection was cancelled.
            LoggerManager.GetLogger<SecureWebClient>().Info(StringExtensions.Format(ResourceProviderFactory.TranslateLabel("CertificadoSeleccionado"), certificado?.Subject));
            return certificado;
        }
    }
}
