namespace BraneLix.Properties {
    using System;

    /// <summary>
    /// Strongly-typed access to Resource1.resx.
    /// </summary>
    internal class Resource1 {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resource1() {
        }

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("BraneLix.Properties.Resource1", typeof(Resource1).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>Connection-string keys, lower case and comma-separated.</summary>
        internal static string UserName {
            get { return ResourceManager.GetString("UserName", resourceCulture); }
        }

        /// <summary>Connection-string keys, lower case and comma-separated.</summary>
        internal static string Password {
            get { return ResourceManager.GetString("Password", resourceCulture); }
        }

        /// <summary>Connection-string keys, lower case and comma-separated.</summary>
        internal static string Server {
            get { return ResourceManager.GetString("Server", resourceCulture); }
        }

        /// <summary>Connection-string keys, lower case and comma-separated.</summary>
        internal static string Database {
            get { return ResourceManager.GetString("Database", resourceCulture); }
        }

        /// <summary>Connection-string keys, lower case and comma-separated.</summary>
        internal static string Workstation {
            get { return ResourceManager.GetString("Workstation", resourceCulture); }
        }

        /// <summary>Connection-string keys, lower case and comma-separated.</summary>
        internal static string Failoverpartner {
            get { return ResourceManager.GetString("Failoverpartner", resourceCulture); }
        }

        /// <summary>Connection-string keys, lower case and comma-separated.</summary>
        internal static string ApplicationName {
            get { return ResourceManager.GetString("ApplicationName", resourceCulture); }
        }

        /// <summary>Connection-string keys, lower case and comma-separated.</summary>
        internal static string ConnectionTimeOut {
            get { return ResourceManager.GetString("ConnectionTimeOut", resourceCulture); }
        }
    }
}
