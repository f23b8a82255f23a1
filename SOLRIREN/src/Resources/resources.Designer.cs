namespace SOLRIREN.Resources
{
    /// <summary>
    /// The "resources" dictionary of this program (resources.resx, embedded as SOLRIREN.resources,
    /// the name the localization lookups of assembly "SOLRIREN" open).
    /// </summary>
    internal class resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("SOLRIREN.resources", typeof(resources).Assembly);
                }
                return resourceMan;
            }
        }
    }
}
