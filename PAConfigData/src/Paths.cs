namespace PAConfigData
{
    /// <summary>
    /// Paths are joined by string concatenation, so each constant starts with "/" and has no
    /// trailing slash; EndpointsPath resolves to "/config_endpoints/endpoints".
    /// </summary>
    internal static class Paths
    {
        /// <summary> Global path to the local configuration package. </summary>
        public const string LocalConfigPath = "/config";

        /// <summary> Global path to the domain configuration package. </summary>
        public const string DomainConfigPath = "/domain/config";

        /// <summary> Global path to the remote endpoint configuration. </summary>
        public const string ConfigEndpointsPath = "/config_endpoints";

        /// <summary> Global path to the endpoint list. </summary>
        public const string EndpointsPath = ConfigEndpointsPath + "/endpoints";

        /// <summary> Global path to the extensive endpoint comments. </summary>
        public const string CommentsPath = "/comments";

        /// <summary> Full XPath to the list of created endpoint profiles (not cim1 profiles). </summary>
        public const string EndpointProfilesPath = ConfigEndpointsPath + "/profile_set[creator=\"emt\"]";
    }
}
