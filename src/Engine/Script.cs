namespace NowherePatrol.Engine
{
    /// <summary>
    /// A script class found by ScriptManager (or created directly); Start binds its functions,
    /// Dispose unbinds them before a reload.
    /// </summary>
    public class Script
    {
        /// <summary>
        /// Class name and source file name, set by ScriptManager after construction.
        /// </summary>
        public string Name;
        public string PathName;

        public virtual void Start()
        {
        }

        public virtual void Dispose()
        {
        }

        public virtual void initialize()
        {
        }
    }
}
