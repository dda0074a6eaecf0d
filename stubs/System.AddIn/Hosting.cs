// Stand-in for the hosting part of System.AddIn: finds add-ins in a pipeline folder laid out
// as the framework lays it out (Contracts, AddInViews, AddInSideAdapters, HostSideAdapters,
// AddIns/<name>) and activates them in the host's own AppDomain.
using System.AddIn.Pipeline;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace System.AddIn.Hosting
{
    /// <summary>Finds the add-ins of a pipeline folder.</summary>
    public static class AddInStore
    {
        static readonly List<string> s_probeFolders = new List<string>();

        /// <summary>
        /// Finds every add-in in the pipeline that a host adapter can present as the given host view.
        /// </summary>
        public static Collection<AddInToken> FindAddIns(Type hostViewOfAddIn, string pipelineRootFolderPath)
        {
            // The framework's FindAddIns reads the store files that AddInStore.Update or Rebuild
            // write. This stub keeps no store: on each call it loads every assembly in the
            // pipeline folders and matches the attributed types, so add-ins appear without an
            // update step.
            if (hostViewOfAddIn == null)
            {
                throw new ArgumentNullException("hostViewOfAddIn");
            }
            string root = Path.GetFullPath(pipelineRootFolderPath);
            foreach (string segment in new[] { "Contracts", "AddInViews", "AddInSideAdapters", "HostSideAdapters", "AddIns" })
            {
                if (!Directory.Exists(Path.Combine(root, segment)))
                {
                    throw new DirectoryNotFoundException("The pipeline folder " + root + " has no " + segment + " folder.");
                }
            }
            AddProbeFolders(root);

            var tokens = new Collection<AddInToken>();
            foreach (Type hostAdapter in TypesIn(Path.Combine(root, "HostSideAdapters"), typeof(HostAdapterAttribute)))
            {
                Type contract = SingleParameter(hostAdapter, typeof(AddInContractAttribute));
                if (contract == null || !hostViewOfAddIn.IsAssignableFrom(hostAdapter))
                {
                    continue;
                }
                foreach (Type addInAdapter in TypesIn(Path.Combine(root, "AddInSideAdapters"), typeof(AddInAdapterAttribute)))
                {
                    Type addInView = SingleParameter(addInAdapter, typeof(AddInBaseAttribute));
                    if (addInView == null || !contract.IsAssignableFrom(addInAdapter))
                    {
                        continue;
                    }
                    foreach (string addInFolder in Directory.GetDirectories(Path.Combine(root, "AddIns")))
                    {
                        foreach (Type addIn in TypesIn(addInFolder, typeof(AddInAttribute)))
                        {
                            if (addInView.IsAssignableFrom(addIn) && addIn.GetConstructor(Type.EmptyTypes) != null)
                            {
                                var attribute = (AddInAttribute)addIn.GetCustomAttributes(typeof(AddInAttribute), false)[0];
                                tokens.Add(new AddInToken(attribute, addIn, addInAdapter, hostAdapter));
                            }
                        }
                    }
                }
            }
            return tokens;
        }

        static void AddProbeFolders(string root)
        {
            lock (s_probeFolders)
            {
                if (s_probeFolders.Count == 0)
                {
                    AppDomain.CurrentDomain.AssemblyResolve += ResolveFromPipeline;
                }
                foreach (string segment in new[] { "Contracts", "AddInViews", "AddInSideAdapters", "HostSideAdapters" })
                {
                    string folder = Path.Combine(root, segment);
                    if (!s_probeFolders.Contains(folder))
                    {
                        s_probeFolders.Add(folder);
                    }
                }
            }
        }

        /// <summary>
        /// Lets the pipeline's assemblies find each other: an assembly already loaded is used again,
        /// else the pipeline folders are searched by file name.
        /// </summary>
        static Assembly ResolveFromPipeline(object sender, ResolveEventArgs args)
        {
            string name = new AssemblyName(args.Name).Name;
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
            if (loaded != null)
            {
                return loaded;
            }
            lock (s_probeFolders)
            {
                foreach (string folder in s_probeFolders)
                {
                    string path = Path.Combine(folder, name + ".dll");
                    if (File.Exists(path))
                    {
                        return Assembly.LoadFrom(path);
                    }
                }
            }
            return null;
        }

        static IEnumerable<Type> TypesIn(string folder, Type attribute)
        {
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetExportedTypes();
                }
                catch (BadImageFormatException)
                {
                    continue;
                }
                foreach (Type type in types)
                {
                    if (type.IsClass && !type.IsAbstract && type.IsDefined(attribute, false))
                    {
                        yield return type;
                    }
                }
            }
        }

        /// <summary>
        /// The type of the one parameter of a type's public constructor, where that type carries the given attribute.
        /// </summary>
        static Type SingleParameter(Type type, Type attribute)
        {
            foreach (ConstructorInfo constructor in type.GetConstructors())
            {
                ParameterInfo[] parameters = constructor.GetParameters();
                if (parameters.Length == 1 && parameters[0].ParameterType.IsDefined(attribute, false))
                {
                    return parameters[0].ParameterType;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Names one add-in found in a pipeline and activates it. Its fields hold strings alone,
    /// so that it can be written to disk and read back, and two tokens of one add-in are equal.
    /// </summary>
    [Serializable]
    public sealed class AddInToken
    {
        readonly string _name;
        readonly string _publisher;
        readonly string _version;
        readonly string _description;
        readonly string _addInFullName;
        readonly string _assemblyName;
        readonly string _addInPath;
        readonly string _addInAdapterType;
        readonly string _addInAdapterPath;
        readonly string _hostAdapterType;
        readonly string _hostAdapterPath;

        internal AddInToken(AddInAttribute attribute, Type addIn, Type addInAdapter, Type hostAdapter)
        {
            _name = attribute.Name;
            _publisher = attribute.Publisher;
            _version = attribute.Version;
            _description = attribute.Description;
            _addInFullName = addIn.FullName;
            _assemblyName = addIn.Assembly.FullName;
            _addInPath = addIn.Assembly.Location;
            _addInAdapterType = addInAdapter.FullName;
            _addInAdapterPath = addInAdapter.Assembly.Location;
            _hostAdapterType = hostAdapter.FullName;
            _hostAdapterPath = hostAdapter.Assembly.Location;
        }

        public string Name { get { return _name; } }
        public string Publisher { get { return _publisher; } }
        public string Version { get { return _version; } }
        public string Description { get { return _description; } }
        public string AddInFullName { get { return _addInFullName; } }
        public AssemblyName AssemblyName { get { return new AssemblyName(_assemblyName); } }

        /// <summary>
        /// Activates the add-in in the given domain, which must be the host's own, and returns it as the host view.
        /// </summary>
        public T Activate<T>(AppDomain target)
        {
            if (target != AppDomain.CurrentDomain)
            {
                throw new NotSupportedException("Add-ins are activated in the host's own AppDomain only.");
            }
            // The framework builds the add-in and its adapters in the target domain and joins them
            // across that boundary. This stub creates the add-in, then the add-in adapter, then
            // the host adapter, all in the current domain, and passes each new object straight to
            // the next constructor.
            object addIn = Activator.CreateInstance(Assembly.LoadFrom(_addInPath).GetType(_addInFullName, true));
            object contract = Activator.CreateInstance(Assembly.LoadFrom(_addInAdapterPath).GetType(_addInAdapterType, true), addIn);
            object view = Activator.CreateInstance(Assembly.LoadFrom(_hostAdapterPath).GetType(_hostAdapterType, true), contract);
            AddInController.Register(view, new AddInController(this, target));
            return (T)view;
        }

        public override bool Equals(object obj)
        {
            AddInToken other = obj as AddInToken;
            return other != null && Key() == other.Key();
        }

        public override int GetHashCode()
        {
            return Key().GetHashCode();
        }

        string Key()
        {
            return string.Join("|", _name, _publisher, _version, _description, _addInFullName, _assemblyName,
                _addInPath, _addInAdapterType, _addInAdapterPath, _hostAdapterType, _hostAdapterPath);
        }
    }

    /// <summary>Gives the token and domain of an activated add-in.</summary>
    public sealed class AddInController
    {
        static readonly Dictionary<object, AddInController> s_controllers = new Dictionary<object, AddInController>();

        internal AddInController(AddInToken token, AppDomain domain)
        {
            Token = token;
            AppDomain = domain;
        }

        public AddInToken Token { get; private set; }
        public AppDomain AppDomain { get; private set; }

        internal static void Register(object view, AddInController controller)
        {
            lock (s_controllers)
            {
                s_controllers[view] = controller;
            }
        }

        /// <summary>
        /// The framework's AddInController also offers Shutdown to unload an add-in. This one only
        /// looks up the table that Activate fills, and its entries are never removed.
        /// </summary>
        public static AddInController GetAddInController(object addIn)
        {
            lock (s_controllers)
            {
                AddInController controller;
                if (addIn == null || !s_controllers.TryGetValue(addIn, out controller))
                {
                    throw new ArgumentException("The object is not an add-in activated by the pipeline.", "addIn");
                }
                return controller;
            }
        }
    }
}
