namespace quavoza.top0CameraTool.TOP0ServerTools.PublicModels
{
    /// <summary>
    /// api/Version/GetLatestVersion
    /// </summary>
    public class TOP0VersionMsg
    {
        public string LatestVersion { get; set; }

        //The asked version is no longer supported
        public bool NeedUpdate { get; set; }
    }
}
