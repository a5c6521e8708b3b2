using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;

namespace Tests
{
    /// <summary>
    /// Runs a test in a fresh copy of the engine, the game, the host and the server, as a new start of the
    /// app (Unity's domain reload) does: no static state of an earlier boot survives. The body must be a
    /// static method; it runs in the copy loaded into a new AssemblyLoadContext.
    /// </summary>
    public sealed class Domain : AssemblyLoadContext
    {
        static readonly string[] _own = { "Tests", "Game", "UnityEngine", "Host", "Server" };

        Domain() : base(isCollectible: true) { }

        protected override Assembly Load(AssemblyName name)
        {
            if (Array.IndexOf(_own, name.Name) < 0) return null;
            return LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"));
        }

        public static void Run(Action body)
        {
            var domain = new Domain();
            try
            {
                Assembly tests = domain.LoadFromAssemblyName(body.Method.DeclaringType.Assembly.GetName());
                tests.ManifestModule.ResolveMethod(body.Method.MetadataToken).Invoke(null, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            finally
            {
                domain.Unload();
            }
        }
    }
}
