using System;
using System.Security.Cryptography;
using System.Text;

namespace Ralrolio.Core.Infraestructure.Utils
{
    public static class AuthenticationUtils
    {
        /// <summary>
        /// SHA-256 en Base64 de la contraseña unida al login, de modo que la misma contraseña da un
        /// hash distinto para cada usuario.
        /// </summary>
        public static string CalculateHash(string password, string login)
        {
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(login + "\n" + password)));
            }
        }
    }
}
