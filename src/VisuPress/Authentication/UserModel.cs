namespace VisuPress.Authentication
{
    /// <summary>
    /// The user signed in to the VisuPress web API. The sign-in service that issues the access token is not part of this library.
    /// </summary>
    public class UserModel
    {
        /// <summary>
        /// The user's name.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// The access token sent with each request (as a bearer token).
        /// </summary>
        public string AccessToken { get; set; }
    }
}
