using Ralrolio.Core.Application.Dto;
using Ralrolio.Core.Application.Dto.Security;
using Ralrolio.Core.Domain;
using Ralrolio.Core.Domain.Entities.Security;
using Ralrolio.Core.Domain.Specification;
using Ralrolio.Core.Infraestructure.CrossCutting.Dependency;
using Ralrolio.Core.Infraestructure.CrossCutting.Scope;
using Ralrolio.Core.Infraestructure.Utils;
using System;
using System.Threading;
using System.Security.Principal;
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Application.Dto.Base;

namespace Ralrolio.Core.Application.Authentication
{
    public class AuthenticationProvider
        <TUser, TAmbit, TUserDto, TAmbitDto, TPermission, TPermissionDto, TRole, TRoleDto>
        : IAuthenticationProvider<TUser, TAmbit, TUserDto, TAmbitDto, TPermission, TPermissionDto, TRole, TRoleDto>
        where TUser : User<TRole, TPermission, TAmbit>
        where TAmbit : Entity
        where TUserDto : UserDto<TRoleDto, TPermissionDto, TAmbitDto>, new()
        where TAmbitDto : BaseDto
        where TPermission : Permission<TAmbit>
        where TRole : UserRole<TPermission, TAmbit>
        where TRoleDto : UserRoleDto<TPermissionDto, TAmbitDto>        
        where TPermissionDto : PermissionDto<TAmbitDto>
    {
        public AuthenticationProvider(IRepositoryFactory repoFactory, ISuperAdminProvider<TUser, TRole, TPermission, TAmbit> superAdminProvider)
        {
            this.RepoFactory = repoFactory;
            this.SuperAdminProvider = superAdminProvider;
        }

        private IRepositoryFactory RepoFactory { get; set; }        
        private ISuperAdminProvider<TUser, TRole, TPermission, TAmbit> SuperAdminProvider { get; set; }

        #region IAuthenticationProvider Members

        /// <summary>
        /// Obtiene el usuario usando el login y la contraseña proporcionadas.
        /// </summary>
        /// <param name="login">Este usuario identifica al usuario que está intentando acceder a la aplicación.</param>
        /// <param name="password">Esta contraseña autentica el usuario que está intentando accede a la aplicación.</param>
        /// <returns>
        /// The <typeparamref name="TUserDto"/>.
        /// </returns>
        /// <exception cref="UnauthorizedAccessException">login es null o las credenciales no son válidas.</exception>
        public TUserDto AuthenticateUser(string login, string password, bool setUserIntoPrincipal = true)
        {
            // A null login is rejected before hashing because the login is part of the hash input.
            if (login == null)
            {
                throw new UnauthorizedAccessException("Login must be indicate to continue");
            }

            TUser user = null;

            // The hash depends on both password and login, so the same password gives different
            // hashes for different logins; stored HashedPassword values must be produced the same
            // way.
            string hashedPassword = AuthenticationUtils.CalculateHash(password, login);

            // The super-administrator is checked first, so a stored user with the same login is
            // only looked up when this returns no user.
            user = SuperAdminProvider.AuthenticateUser(login, hashedPassword);

            if (user == default(TUser))
            {
                user = GetUser(login);
            }

            // The hash is compared again here for both sources, and unknown login and wrong
            // password raise the same exception so callers cannot tell them apart.
            if (user == default(TUser) || user.HashedPassword != hashedPassword)
            {
                throw new UnauthorizedAccessException("Access denied. Please provide some valid credentials.");
            }

            TUserDto userDto = user.ProjectedAs<TUserDto>();

            //APLICAMOS información del usuario autenticado a Principal
            if (setUserIntoPrincipal) SetUserIntoPrincipal(userDto);

            return userDto;
        }

        /// <summary>
        /// Comprueba que el usuario y la contraseña pertenecen a un usuario con rol de Super Administrador.
        /// </summary>
        /// <param name="login">Usuario a ser comprobado.</param>
        /// <param name="password">Contraseña a ser comprobada.</param>
        /// <returns>True si los datos pertenecen a un usuario con rol de Super Administrador, False si no.</returns>
        public bool IsSuperAdmin(string login, string password)
        {
            var hashedPassword = AuthenticationUtils.CalculateHash(password, login);

            return this.SuperAdminProvider.IsSuperAdmin(login, hashedPassword);
        }

        /// <summary>
        /// Obtiene el Id del usuario actualmente autenticado.
        /// </summary>
        /// <returns>Id del usuario autenticado.</returns>
        public int GetCurrentUserId()
        {
            var user = GetCurrentUser();
            return user.Id;

        }

        /// <summary>
        /// Obtiene el nombre del usuario actualmente autenticado.
        /// </summary>
        /// <returns>Nombre del usuario autenticado.</returns>
        public string GetCurrentUserName()
        {
            var user = this.GetCurrentUser();
            return user.UserName;
        }

        /// <summary>
        /// Obtiene la información del usuario actualmente autenticado.
        /// </summary>
        /// <returns>Información del usuario actualmente autenticado.</returns>
        /// <exception cref="InvalidCastException">Si no fuera una instancia de mi clase Principal.</exception>
        public TUserDto GetCurrentUser()
        {
            // Throws InvalidCastException if the thread principal is not this Principal type, and
            // NullReferenceException on an anonymous identity because its User is null.
            Principal<TPermission, TAmbit, TPermissionDto, TAmbitDto, TRoleDto> principal = (Principal<TPermission, TAmbit, TPermissionDto, TAmbitDto, TRoleDto>)System.Threading.Thread.CurrentPrincipal;
            return (TUserDto)principal.Identity.User;
        }

        /// <summary>
        /// Comprueba si el usuario actualmente autenticado pertenece al rol Super Administrador.
        /// </summary>
        /// <returns>True si el usuario actual es Super Administrador, False si no.</returns>
        public bool CurrentUserIsSuperAdmin()
        {
            var user = GetCurrentUser();
            // The stored hash is passed as-is because it is already hashed, matching what
            // AuthenticateUser passes to the provider.
            return this.SuperAdminProvider.IsSuperAdmin(user.UserName, user.HashedPassword);
        }

        public void RefreshCurrentUserIntoIdentity()
        {
            // Super-administrators are skipped because they are not reloaded from the repository;
            // only stored users are re-read by login and re-projected.
            if (!this.CurrentUserIsSuperAdmin())
            {
                var currentUserDto = GetCurrentUser();
                var user = GetUser(currentUserDto.UserName);
                TUserDto userDto = user.ProjectedAs<TUserDto>();
                SetUserIntoPrincipal(userDto);
            }
        }

        /// <summary>
        /// Aplica la información de un usuario al Principal de la aplicación.
        /// Dicho Principal pasará a identificarse como ese usuario.
        /// </summary>
        /// <param name="user">Usuario a aplicar.</param>
        private static void SetUserIntoPrincipal(TUserDto user)
        {
            Identity<TRoleDto, TPermissionDto, TAmbitDto> identity = new Identity<TRoleDto, TPermissionDto, TAmbitDto>(user);
            Principal<TPermission, TAmbit, TPermissionDto, TAmbitDto, TRoleDto> principal = (Principal<TPermission, TAmbit, TPermissionDto, TAmbitDto, TRoleDto>)System.Threading.Thread.CurrentPrincipal;

            // Only a null principal reaches this message; a principal of another type fails
            // earlier at the cast.
            if (principal == null)
                throw new ArgumentException("The application's default thread principal must be set to a CustomPrincipal object on startup.");

            principal.Identity = identity;
        }

        private TUser GetUser(string login)
        {
            return this.RepoFactory.GetSingleMatching<TUser>(UserSpecifications.UserByLogin<TUser>(login));
        }
        #endregion
    }
}
