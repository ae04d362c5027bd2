namespace Gallabex.Authentication {
    
    
    /// <summary>
    /// Provides information about the current authenticated user.
    /// </summary>
    public class AuthenticationContext : IAuthenticationContext {
        
        private readonly AuthService authService;
        
        private LockedValue2<string> displayName = new LockedValue2<string>(null);
        
        /// <summary>
        /// Initializes an AuthenticationContext.
        /// </summary>
        /// <param name="authService">Authentication service instance</param>
        public AuthenticationContext(AuthService authService) {
            this.authService = authService;
        }

        /// <summary>
        /// The associated authentication service
        /// </summary>
        public AuthService Service {
            get {
                return authService;
            }
        }
        
        /// <summary>
        /// The user login name.
        /// </summary>
        public string UserLogin {
            get {
                var profile = Service.GetUserProfile();
                // This is null when no profile is available.
                return profile != null ? profile.GetSecond() : null;
            }
        }
        
        /// <summary>
        /// Display name of user.
        /// </summary>
        public string UserDisplayName {
            get {
                return displayName.Value;
            }
            set {
                displayName.Value = value;
            }
        }

        public System.Threading.Tasks.Task<string> GetAuthorizationHeaderAsync(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken)) {
            return Service.GetAccessTokenAsync(cancellationToken);
        }
    }
}
