/*
 * Builds, loads and forwards calls to a companion proxy assembly for one subassembly class. The
 * static constructor decides whether the proxy DLL beside this assembly must be rebuilt from a
 * template next to the host executable. If so, it fills the template's placeholders and compiles
 * it with CodeDom, then loads the DLL and resolves four method handles plus one instance of the
 * generated type. The public methods invoke those handles on that single static instance, so every
 * wrapper object shares one proxy.
 */
#pragma warning disable 1591

namespace Subassembly
{
    using System;
    using System.IO;
    using System.Reflection;
    
    internal class Graben_verbaut_Bettungstyp_3_variabel_V2021
    {
        #region Private

        /// <summary>
        /// Shared proxy instance, set last in InitializeMethods, so it is still null if any earlier
        /// loading or lookup step threw.
        /// </summary>
        private static object _subassemblyProxy = null;
        private static MethodInfo _DrawMethod = null;
        private static MethodInfo _GetLogicalNamesMethod = null;
        private static MethodInfo _GetInputParametersMethod = null;
        private static MethodInfo _GetOutputParametersMethod = null;

        #endregion

        #region Static constructor

        /// <summary>
        /// Runs once before first use of the type, so the public methods never run before this
        /// setup has finished or returned.
        /// </summary>
        static Graben_verbaut_Bettungstyp_3_variabel_V2021()
        {
            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;

            // The proxy DLL is kept beside this assembly, while the template is looked up beside
            // the host executable.
            string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // Proxy dll name
            string outputDLLPath = Path.Combine(assemblyPath, "318aa245302f4b7493a2f556f4bb8ccb_Proxy.dll");

            // Template path
            string executableFolder = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            string templatePath = Path.Combine(executableFolder,"ProxyDllTemplate.tpl");
 
            // Compile Proxy files from templates if needed.
            bool needRecompile = false;
            // A missing DLL always triggers compilation; an existing one is rebuilt only when the
            // template is newer.
            if (!File.Exists(outputDLLPath))
            {
                needRecompile = true;
            }
            else
            {
                // Without a template the constructor returns early, so an existing DLL is neither
                // checked nor loaded and the method fields stay null.
                if (File.Exists(templatePath))
                {
                    DateTime proxyDLLLastWrite = File.GetLastWriteTime(outputDLLPath);
                    DateTime templateLastWrite = File.GetLastWriteTime(templatePath);
                    // For example, a DLL written at 09:00 and a template at 10:00 give 09:00 <
                    // 10:00 and a rebuild, while equal times keep the DLL.
                    if (proxyDLLLastWrite < templateLastWrite)
                    {
                        // Template has been updated.
                        needRecompile = true;
                    }
                }
                else
                {
                    // Template doesn't exist. Do nothing.
                    return;
                }
            }

            if (needRecompile)
            {
                // Read template.
                string proxyCodes = File.ReadAllText(templatePath);

                // Replace with the actual values.
                proxyCodes = proxyCodes.Replace("%SubassemblyClassName_Proxy%", "Graben_verbaut_Bettungstyp_3_variabel_V2021");
                // Replace substitutes every occurrence of each placeholder as plain text.
                proxyCodes = proxyCodes.Replace("%XamlFileName_Proxy%", "318aa245302f4b7493a2f556f4bb8ccb");
                proxyCodes = proxyCodes.Replace("%Version_Proxy%", "13.2.1758.0");

                // Other information needed during the compile process.
                string[] assembliesReferenced = new string[3]
                {
                    "System.Windows.Forms.dll",
                    "Microsoft.CSharp.dll",
                    "System.dll"
                };

                // Always delete the original one.
                if (File.Exists(outputDLLPath))
                    File.Delete(outputDLLPath);

                // Deleting first means a failed compile leaves no DLL, so the next run takes the
                // missing-DLL path and tries again; a compile error throws out of the static
                // constructor.
                CompileCodes(proxyCodes, assembliesReferenced, outputDLLPath);
            }
            
            // Create static method infos.
            InitializeMethods(outputDLLPath);
        }

        #endregion

        #region Private static methods

        private static void InitializeMethods(string dllFile)
        {
            // Exceptions are swallowed, so the method fields set before a failure keep their
            // values and the rest stay null.
            try
            {
                // Initialize the assembly.
                Assembly proxyAssembly = Assembly.LoadFrom(dllFile);
                
                // Get type generated from the subassembly.
                Type subassemblyProxyType = proxyAssembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.Graben_verbaut_Bettungstyp_3_variabel_V2021", true);
                
                // Get method info.
                _DrawMethod = subassemblyProxyType.GetMethod("Draw");

                // GetMethod returns null when the generated type has no public method with this
                // name.
                _GetLogicalNamesMethod = subassemblyProxyType.GetMethod("GetLogicalNames");
                
                _GetInputParametersMethod = subassemblyProxyType.GetMethod("GetInputParameters");
                
                _GetOutputParametersMethod = subassemblyProxyType.GetMethod("GetOutputParameters");
                
                // Create an instance of the proxy type.
                _subassemblyProxy = Activator.CreateInstance(subassemblyProxyType);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The third constructor argument asks for debug information, and the output path makes the
        /// compiler write the DLL to disk.
        /// </summary>
        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // Set up the compiler parameters.
            System.CodeDom.Compiler.CompilerParameters compileParams = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
            // Produces a library that InitializeMethods can load with Assembly.LoadFrom.
            compileParams.GenerateExecutable = false;
            
            using (Microsoft.CSharp.CSharpCodeProvider proxyProvider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                var proxyCompileResults = proxyProvider.CompileAssemblyFromSource(compileParams, new string[] { sourceCodes });
                // Only errors abort; warnings in the results are ignored.
                if (proxyCompileResults.Errors.HasErrors)
                {
                    throw new ApplicationException("Failed to compile assembly from source!" + proxyCompileResults.Errors.ToString());
                }
            }
        }

        #endregion

        #region Public methods

        public void Draw()
        {
            // Passes null as the argument list and discards any return value, so the proxy's Draw
            // is called with no arguments.
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }
        
        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }

        #endregion
        
        #region Normal constructor

        /// <summary>
        /// Empty, since all state is static and prepared once in the static constructor.
        /// </summary>
        public Graben_verbaut_Bettungstyp_3_variabel_V2021()
        {

        }
        
        #endregion
    }
}
