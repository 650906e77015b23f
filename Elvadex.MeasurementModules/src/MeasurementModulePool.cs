/*
 * Finds measurement module plug-ins in a directory, keeps one prototype and one license holder per
 * module, and saves, copies and loads measurements, templates and layouts. Load is the only way to
 * build a pool: it scans the matching DLLs, creates one module per DLL, builds a LicenseWrapper
 * per module name, and then publishes the pool through ModuleController. Each instance made later
 * by CreateModuleInstance or LoadMeasurement gets the shared wrapper for its type, so license
 * refreshes made by the timer reach instances that already exist. A measurement is stored as a zip
 * with one entry that holds the module's serialized data contract. Loading reads that entry, takes
 * the module type from the namespace text, rewrites a few renamed names and then deserializes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

using System.Timers;

using Elvadex.Common;
using dotNETUtils;
using Ionic.Zip;

namespace Elvadex.MeasurementModules
{
    public class MeasurementModulePool
    {
        /// <summary>
        /// File name pattern used for the recursive DLL search. Only assemblies named with this
        /// prefix are scanned.
        /// </summary>
        private readonly string modulesPattern = "Elvadex.MeasurementModules.*.dll";
        private string dirPath;

        /// <summary>
        /// Holds one wrapper per module name. Modules share the wrapper object itself, and only its
        /// License property is replaced, so every holder sees the update. Because Add is used, two
        /// modules that report the same Name make loading throw.
        /// </summary>
        private Dictionary<string, LicenseWrapper> licensesMap = new Dictionary<string, LicenseWrapper>();

        /// <summary>
        /// Created at most once per pool, and only when the licenses are detected rather than
        /// granted directly.
        /// </summary>
        private Timer timer = null;

        #region Constructor

        /// <summary>
        /// Private, so pools come only from Load, which fills Modules before the pool is published.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private MeasurementModulePool()
        {
            Modules = new List<MeasurementModuleInfo>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The list of all loaded modules.
        /// </summary>
        public List<MeasurementModuleInfo> Modules { get; private set; }

        #endregion

        #region Loading methods

        /// <summary>
        /// Loads the modules from the given directory; the pool becomes ModuleController.MeasurementModulePool.
        /// </summary>
        /// <param name="path">The directory containing the modules, without the trailing directory separator.</param>
        /// <returns>The pool containing all measurement modules from the given directory.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MeasurementModulePool Load(string path)
        {
            // The pool is fully loaded before ModuleController is given it. If LoadModules throws,
            // the previously published pool stays in place.
            MeasurementModulePool pool = new MeasurementModulePool();
            pool.LoadModules(path);
            ModuleController.MeasurementModulePool = pool;
            return pool;
        }

        /// <summary>
        /// Loads the plug-ins from the given directory.
        /// </summary>
        /// <param name="path">The directory containing the plug-ins, without the trailing directory separator.</param>
        /// <param name="parallel">Whether every plug-in is loaded in its own thread.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadModules(string path, bool parallel = false)
        {

            // Kept on the instance before the existence check, so it holds the path even when the
            // check throws.
            dirPath = path;

            if (!Directory.Exists(dirPath))
                throw new ArgumentException(dirPath + " directory doesn't exists.");

            // first: get all dlls containing modules from the given directory
            string[] assemblyNames = Directory.GetFiles(dirPath, modulesPattern, SearchOption.AllDirectories);

            // Holds the prototype instances. They are used only to read Name and PublicLicenseKey
            // and to build the MeasurementModuleInfo entries.
            List<MeasurementModule> modules = new List<MeasurementModule>();

            if (parallel)
            {
                // Load always passes the default false, so this branch runs only for a caller that
                // asks for parallel loading. Each DLL path is handed to
                // ParallelMeasurementSetupFactory.DoWork on an STA worker.
                ParallelProcessor<string, MeasurementModule> processor = new ParallelProcessor<string, MeasurementModule>(new ParallelMeasurementSetupFactory(), System.Threading.ApartmentState.STA);

                // we start load from dll in parallel threads. Every dll has its own thread
                foreach (string assemblyName in assemblyNames)
                {
                    processor.PutWork(assemblyName);
                }

                // wait for all dlls
                processor.WaitForFinishAndStop();
                modules = processor.GetResults();
            }
            else
            {
                foreach (string assemblyName in assemblyNames)
                {
                    // Loads the assembly into the current domain. If any type in it cannot be
                    // loaded, GetTypes throws and the whole load stops with that exception.
                    Type[] moduleDLLTypes = Assembly.LoadFrom(assemblyName).GetTypes();

                    foreach (Type typeMod in moduleDLLTypes)
                    {
                        // Abstract classes are skipped before the attribute test, so an abstract
                        // base that carries the attribute is never instantiated.
                        if (typeMod.IsAbstract)
                            continue;

                        // The attribute may be inherited (the true argument), and the type must
                        // derive from MeasurementModule. A DLL with no such type adds nothing.
                        if (typeMod.IsDefined(typeof(MeasurementModuleAttribute), true) && typeof(MeasurementModule).IsAssignableFrom(typeMod))
                        {
                            // create simple instance of the module class
                            modules.Add((MeasurementModule)Activator.CreateInstance(typeMod));
                            // Only the first qualifying type per DLL becomes a module, in the
                            // order GetTypes returns them.
                            break;
                        }
                    }
                }
            }

            foreach (MeasurementModule module in modules)
            {
                // Builds the wrappers before any license is known. The branches below only fill
                // their License property.
                licensesMap.Add(module.Name, new LicenseWrapper(module.PublicLicenseKey));
            }

            // When this check returns true, every module gets a valid advanced-feature license, no
            // detection runs and no timer is started.
            if (CopyProtectorLib.Utils.CheckAITComputer())
            {
                foreach (KeyValuePair<string, LicenseWrapper> entry in licensesMap)
                {
                    CopyProtectorLib.License license = new CopyProtectorLib.License();
                    license.Name = entry.Key;
                    license.Valid = true;
                    license.FeatureSet = CopyProtectorLib.License.ADVANCED_FEATURESET;
                    entry.Value.License = license;
                }
            }
            else
            {
                // Runs once right away, so the modules have licenses before they are attached
                // below.
                DetectLicenses();

                // check the licenses again every minute
                if (timer == null)
                {
                    // Interval is in milliseconds. With AutoReset true it keeps firing until the
                    // pool's timer is disabled.
                    timer = new Timer(60000);
                    timer.Elapsed += OnLicenseTimerElapsed;
                    timer.AutoReset = true;
                    timer.Enabled = true;
                }
            }

            // Must come after the license step, because it reads the wrappers by module name and
            // passes them to the prototypes.
            foreach (MeasurementModule module in modules)
            {
                module.License = licensesMap[module.Name];
                Modules.Add(new MeasurementModuleInfo(module));
            }
        }

        /// <summary>
        /// Runs on a System.Timers thread-pool thread. Any exception from detection is swallowed,
        /// so the wrappers keep their previous licenses until the next tick.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnLicenseTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                DetectLicenses();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fills the License of every wrapper. Modules with a detected license get it, and all
        /// others get a valid demo-feature license. A module with a null or empty public key is
        /// never queried, so it always ends up in demo mode.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DetectLicenses()
        {
            Dictionary<string, string> publicKeys = new Dictionary<string, string>();
            Dictionary<string, CopyProtectorLib.License> detected;

            foreach (KeyValuePair<string, LicenseWrapper> entry in licensesMap)
            {
                if (string.IsNullOrEmpty(entry.Value.PublicLicenseKey))
                    continue;

                publicKeys.Add(entry.Key, entry.Value.PublicLicenseKey);
            }

            // Only names that have a key are passed, and the result is matched back by the same
            // module name.
            detected = CopyProtectorLib.Utils.DetectLicenses(publicKeys, null);

            foreach (KeyValuePair<string, LicenseWrapper> entry in licensesMap)
            {
                if (detected.ContainsKey(entry.Key))
                {
                    entry.Value.License = detected[entry.Key];
                }
                else
                {
                    // modules without a detected license run in demo mode
                    CopyProtectorLib.License demo = new CopyProtectorLib.License();
                    demo.Name = entry.Key;
                    demo.Valid = true;
                    demo.FeatureSet = CopyProtectorLib.License.DEMO_FEATURESET;
                    entry.Value.License = demo;
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing. Known names go through the Type
        /// overload, so the result carries its hash and license.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MeasurementModule CreateModuleInstance(string moduleName)
        {
            MeasurementModuleInfo info = GetModuleInfo(moduleName);

            if (info != null)
                return CreateModuleInstance(info.ModuleClassType);

            return null;
        }

        /// <summary>
        /// Linear scan with exact, case-sensitive equality. The first match in load order wins.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MeasurementModuleInfo GetModuleInfo(string moduleName)
        {
            foreach (MeasurementModuleInfo moduleInfo in Modules)
            {
                if (moduleInfo.Name == moduleName)
                    return moduleInfo;
            }

            return null;
        }

        /// <summary>
        /// Every new instance gets its VersionHash from its data contract. LoadMeasurement compares
        /// this hash with the one stored in a file.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MeasurementModule CreateModuleInstance(Type moduleType)
        {
            MeasurementModule module;

            module = (MeasurementModule)Activator.CreateInstance(moduleType);
            module.VersionHash = ObjectUtils.GetDataContractHash(module);

            // Throws ArgumentException when moduleType is not one of the loaded module classes, so
            // only pool types can be instantiated here.
            SetLicenseForModule(module);

            return module;
        }

        /// <summary>
        /// Matches by exact runtime type, not by name. It gives the instance the same shared
        /// wrapper that the prototype holds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetLicenseForModule(MeasurementModule module)
        {
            foreach (MeasurementModuleInfo moduleInfo in Modules)
            {
                if (moduleInfo.ModuleClassType == module.GetType())
                {
                    module.License = licensesMap[moduleInfo.Name];
                    return;
                }
            }

            throw new ArgumentException("Licence not found for module " + module.Name);
        }

        /// <summary>
        /// Saves current module measurement.
        /// </summary>
        /// <param name="module"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SaveMeasurement(MeasurementModule module)
        {
            string file = null;

            if (module == null) return false;


            file = module.File;
            if (file == null)
                return SaveMeasurementAs(module);
            else
            {
                if (module.IsImported)
                    return SaveMeasurementAs(module);
            }


            try
            {
                // Failures are shown to the user and reported as false, not rethrown.
                SaveMeasurement(module, file);

                return true;
            }
            catch (Exception e)
            {
                ApplicationMessageHandler.ShowError(e);
                return false;
            }
        }

        /// <summary>
        /// Picks the start folder for the save dialog. The existing directory of the module's own
        /// file takes precedence over ModuleController.SaveLoadDirectory. It returns null when
        /// neither exists. module must not be null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ProposeSavePath(MeasurementModule module)
        {
            string file = null;

            if (ModuleController.SaveLoadDirectory != null && Directory.Exists(ModuleController.SaveLoadDirectory))
                file = ModuleController.SaveLoadDirectory;

            if (!string.IsNullOrEmpty(module.File))
            {
                if (File.Exists(module.File))
                {
                    file = Path.GetDirectoryName(module.File);
                }
            }

            return file;
        }

        /// <summary>
        /// Returns false when the user cancels or the name is empty. module.File is updated only
        /// after the save succeeds, so a failed save leaves the old path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SaveMeasurementAs(MeasurementModule module)
        {
            SaveFileDialog dialog = null;
            string initialDir;
            bool? dialogResult = null;

            if (module == null)
                return false;

            dialog = new SaveFileDialog();
            dialog.Filter = "Daltalix 11 Measurement|*.c11";
            initialDir = ProposeSavePath(module);
            if (initialDir != null)
                dialog.InitialDirectory = initialDir;

            dialog.Title = "Save Measurement";

            if (!string.IsNullOrEmpty(module.File))
            {
                // An imported file keeps its base name but gets the measurement extension. For
                // example, data.xyz becomes data.c11.
                if (module.IsImported)
                    // no non-extension characters in suggested file name
                    dialog.FileName = Path.GetFileNameWithoutExtension(module.File) + ".c11";
                else
                    dialog.FileName = Path.GetFileName(module.File);
            }

            dialogResult = dialog.ShowDialog();

            if (dialogResult.HasValue && dialogResult.Value == true && !string.IsNullOrEmpty(dialog.FileName))
            {
                try
                {
                    string path = dialog.FileName;

                    // Case-sensitive test without the dot. run.c11 records its folder as the
                    // default open path, and run.C11 does not.
                    if (path.EndsWith("c11"))
                    {
                        Elvadex.Common.Globals.FileOpenPaths.DaltalixFilePath = Path.GetDirectoryName(dialog.FileName);
                    }

                    SaveMeasurement(module, dialog.FileName);

                    module.File = dialog.FileName;

                    return true;
                }
                catch (Exception e)
                {
                    ApplicationMessageHandler.ShowError(e);
                    return false;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Exceptions from serialization or zip creation pass to the caller. Every public caller
        /// catches them and shows them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SaveMeasurement(MeasurementModule module, string file)
        {
            MeasurementInfoCategoryData softwareCategory;
            MemoryStream stream = null;

            module.ApplicationBuild = Elvadex.Common.Globals.ApplicationBuild;

            // update measurement info parameters
            softwareCategory = module.MeasurementInfo.GetCategoryData("Software");
            if (softwareCategory != null)
            {
                // Records the build with a b prefix. For example, build 1234 is stored as b1234.
                // This assumes that the Software category has a parameter named after the
                // application.
                softwareCategory.GetParameter(Elvadex.Common.Globals.ApplicationName).ValueAsString = "b" + module.ApplicationBuild.ToString();
            }

            if (stream == null)
                stream = new MemoryStream();

            // write module data to a memory stream
            ObjectUtils.SaveDataContract(module, stream);

            //
            // create output zip file
            //

            stream.Seek(0, SeekOrigin.Begin);

            // This writes a single deflated entry. Its name is the one that
            // LoadMeasurementFromFile and IsElvadexMeasurementFile look for.
            ZipStorer fileData = ZipStorer.Create(file, "Daltalix 11 measurement file");

            // The entry name must match exactly, because LoadMeasurementFromFile and
            // IsElvadexMeasurementFile look only at the first entry's name.
            fileData.AddStream(ZipStorer.Compression.Deflate, "measurement_c11.cmf", stream, DateTime.Now, "Measurement file");

            fileData.Close();

            // Cleared only after the zip is closed. After that, a plain SaveMeasurement writes to
            // the same path again instead of opening the dialog.
            module.IsImported = false;
        }


        /// <summary>
        /// Makes a copy by a serialization round trip through LoadMeasurement(Stream), so the copy
        /// also gets the name rewrites and must be of a loaded module type. It does not get File,
        /// hash or version flags. Only License is copied across.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MeasurementModule CopyMeasurement(MeasurementModule module)
        {
            MemoryStream stream = null;

            if (stream == null)
                stream = new MemoryStream();

            // write module data to a memory stream
            ObjectUtils.SaveDataContract(module, stream);

            stream.Seek(0, SeekOrigin.Begin);

            MeasurementModule newModule = LoadMeasurement(stream);

            newModule.License = module.License;


            return newModule;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SaveTemplate(MeasurementModule module)
        {
            SaveTemplate(module, null);
        }

        /// <summary>
        /// A null file opens a dialog in the templates folder. A given file is used as is, with
        /// dialogResult already true. The template is built on a copy, so CreateTemplate and
        /// IsTemplate never change the module being edited.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SaveTemplate(MeasurementModule module, string file, bool templateForNewMeasurement = false)
        {
            bool? dialogResult = true;

            if (module == null)
                return;

            if (file == null)
            {
                SaveFileDialog dialog = new SaveFileDialog();

                dialog.Filter = "Measurement Template|*.ctf";
                dialog.Title = "Save Measurement Template";

                dialog.InitialDirectory = Elvadex.Common.IO.Paths.TemplatesPath;
                dialogResult = dialog.ShowDialog();
                file = dialog.FileName;
            }

            if (dialogResult == true && !string.IsNullOrEmpty(file))
            {
                try
                {
                    MeasurementModule moduleTemplate = CopyMeasurement(module);

                    moduleTemplate.CreateTemplate(templateForNewMeasurement);

                    moduleTemplate.IsTemplate = true;

                    SaveMeasurement(moduleTemplate, file);
                }
                catch (Exception e)
                {
                    ApplicationMessageHandler.ShowError(e);
                }
            }
        }

        /// <summary>
        /// Shows a save dialog and lets the module write its layout. A cancelled dialog or an empty
        /// name does nothing, and errors are shown, not thrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SaveLayout(MeasurementModule module)
        {
            bool? dialogResult = true;
            string file = null;

            if (module == null)
                return;


            SaveFileDialog dialog = new SaveFileDialog();

            dialog.Filter = "Daltalix Layout File|*.xml";
            dialog.Title = "Save Layout";

            dialogResult = dialog.ShowDialog();
            file = dialog.FileName;



            if (dialogResult == true && !string.IsNullOrEmpty(file))
            {
                try
                {

                    module.SaveLayout(file);

                }
                catch (Exception e)
                {
                    ApplicationMessageHandler.ShowError(e);
                }
            }
        }

        /// <summary>
        /// Shows an open dialog and lets the module read its layout. A cancelled dialog or an empty
        /// name does nothing, and errors are shown, not thrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadLayout(MeasurementModule module)
        {
            bool? dialogResult = true;
            string file = null;

            if (module == null)
                return;


            OpenFileDialog dialog = new OpenFileDialog();

            dialog.Filter = "Daltalix Layout File|*.xml";
            dialog.Title = "Save Layout";

            dialogResult = dialog.ShowDialog();
            file = dialog.FileName;



            if (dialogResult == true && !string.IsNullOrEmpty(file))
            {
                try
                {

                    module.LoadLayout(file);

                }
                catch (Exception e)
                {
                    ApplicationMessageHandler.ShowError(e);
                }
            }
        }

        /// <summary>
        /// Returns null for a null path or when reading fails. Errors in the later steps are shown,
        /// and the loaded module is still returned with the setup done up to that point.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MeasurementModule LoadMeasurement(string file)
        {
            MeasurementModule fresh, moarFresh;

            if (file == null)
                return null;

            fresh = null;

            try
            {
                fresh = LoadMeasurementFromFile(file);

                fresh.File = file;

                // A fresh instance of the same type gives the current VersionHash, ModuleBuild and
                // BuildCompatibility to compare against.
                moarFresh = CreateModuleInstance(fresh.GetType());

                // check the module version compatibility
                fresh.IsVersionIncompatible = moarFresh.VersionHash != fresh.VersionHash && fresh.ModuleBuild < moarFresh.BuildCompatibility;
                // For example, a file saved by build 5, opened where the current build is 8 and
                // BuildCompatibility is 7, is older. It is also incompatible if the hashes differ.
                // With BuildCompatibility 5 or below, it is only older.
                fresh.IsOlderVersion = fresh.ModuleBuild < moarFresh.ModuleBuild;

                // Deserialized data gets the shared wrapper of its type, so loaded measurements
                // follow the same license refreshes as new ones.
                SetLicenseForModule(fresh);

                fresh.UpdateMeasurementInfo();
            }
            catch (Exception e)
            {
                ApplicationMessageHandler.ShowError(e);
            }

            return fresh;
        }

        /// <summary>
        /// Accepts only a zip whose first entry has the exact measurement name. Later entries are
        /// ignored. The entry is extracted into memory before the zip is disposed, so the stream
        /// stays usable afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private MeasurementModule LoadMeasurementFromFile(string file)
        {
            MemoryStream stream = new MemoryStream();
            ZipFile fileData = ZipFile.Read(file);

            try
            {
                if (fileData.Count == 0)
                    throw new IOException("Error reading Daltalix 11 file, no entries found.");

                // find if this is a daltalix measurement file on our side
                if (fileData[0].FileName != "measurement_c11.cmf")
                    throw new IOException("Error reading Daltalix 11 file, measurement entry not found.");

                // extracts the measurement zip entry
                fileData[0].Extract(stream);
            }
            finally
            {
                if (fileData != null)
                    fileData.Dispose();
            }

            // load the measurement type on our side (a thin wrapper over loaded data)
            stream.Seek(0, SeekOrigin.Begin);
            return LoadMeasurement(stream);

        }

        /// <summary>
        /// Reads the whole stream as text and finds the module type. Then it applies the string
        /// rewrites and deserializes a new in-memory copy. The caller's stream is only read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private MeasurementModule LoadMeasurement(Stream stream)
        {
            string measurementName;
            string tmp;
            int idxBegin;
            int idxEnd;
            Type moduleType = null;
            StreamReader reader;
            string content;

            reader = new StreamReader(stream);
            content = reader.ReadToEnd();

            // let's identify the measurement type
            measurementName = "Elvadex.MeasurementModules";

            // The measurement type is the text from the first occurrence of the namespace prefix
            // up to the next quote character. For example, ...Elvadex.MeasurementModules.Foo"
            // yields "Elvadex.MeasurementModules.Foo".
            idxBegin = content.IndexOf(measurementName);
            // No namespace prefix in the text means no module type can be chosen.
            if (idxBegin == -1)
                throw new IOException("Can't identify measurement type");

            idxEnd = content.IndexOf("\"", idxBegin);
            if (idxEnd == -1)
                throw new IOException("Can't identify measurement type");

            // The extracted text must equal a loaded module's namespace exactly, or loading fails
            // below.
            tmp = content.Substring(idxBegin, idxEnd - idxBegin);

            // [DEPRECATED] data contract version conversion
            content = content.Replace("<d3p1:_temCellConfig xmlns:d4p1=\"http://schemas.datacontract.org/2004/07/Elvadex.Hardware.Data\">",
                "<d3p1:_temCellConfig xmlns:d4p1=\"http://schemas.datacontract.org/2004/07/Elvadex.MeasurementLogic.Settings\">");

            // [DEPRECATED] Narda NBM520 vendor name change
            content = content.Replace("Elvadex.Hardware.Drivers.FieldProbe.narda_NBM520",
                "Elvadex.Hardware.Drivers.FieldProbe.vendor_narda_NBM5xx");

            // The rewritten text goes to a new stream, because the replacements can change its
            // length and the original stream has already been read to the end.
            stream = new MemoryStream();
            TextWriter writer = new StreamWriter(stream);
            writer.Write(content);
            writer.Flush();

            foreach (MeasurementModuleInfo moduleInfo in Modules)
            {
                // The first loaded module whose class namespace matches is used. If two modules
                // share a namespace, load order decides which one.
                if (moduleInfo.ModuleClassType.Namespace.Equals(tmp))
                {
                    moduleType = moduleInfo.ModuleClassType;
                    break;
                }
            }

            if (moduleType == null)
                throw new IOException("Measurement type " + tmp + " not available.");

            // move stream to the begining
            stream.Seek(0, SeekOrigin.Begin);

            // Deserializes into the type that was found, using the rewritten content and not the
            // original bytes.
            return (MeasurementModule)ObjectUtils.LoadDataContract(stream, moduleType);
        }

        /// <summary>
        /// Returns true only when the first entry has the exact measurement name. An empty archive
        /// gives false. Errors from opening the zip pass to the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsElvadexMeasurementFile(String file)
        {
            bool isDaltalixFile = false;

            ZipFile fileData = ZipFile.Read(file);
            try
            {
                if (fileData.Count > 0)
                {
                    // find if this is a daltalix measurement file on our side
                    if (fileData[0].FileName == "measurement_c11.cmf")
                    {
                        isDaltalixFile = true;
                    }
                }
                else
                {
                    isDaltalixFile = false;
                }
            }
            finally
            {
                fileData.Dispose();
            }

            return isDaltalixFile;
        }

        /// <summary>
        /// Prints the assemblies and types.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PrintAssembliesAndTypes()
        {
            Assembly[] dlls;
            int i;
            Assembly modDLL;
            IEnumerator<TypeInfo> typesEnumerator;

            Console.WriteLine("\n\nTYPES");

            dlls = AppDomain.CurrentDomain.GetAssemblies();
            for (i = 0; i < dlls.Length; i++)
            {
                modDLL = dlls[i];
                if (!modDLL.FullName.StartsWith("Elvadex.MeasurementModules.ProbeCalibrationFactor"))
                    continue;
                typesEnumerator = modDLL.DefinedTypes.GetEnumerator();
                try
                {
                    while (typesEnumerator.MoveNext())
                    {
                        TypeInfo type = typesEnumerator.Current;
                        Console.WriteLine(type.FullName + ";;  " + type.Namespace);
                    }
                }
                finally
                {
                    typesEnumerator.Dispose();
                }

            }
            Console.WriteLine("\n");
        }

        #endregion

        /// <summary>
        /// Worker used by the parallel branch of LoadModules. Each call loads one DLL and returns a
        /// prototype of its first qualifying module type, using the same selection rules as the
        /// sequential loop.
        /// </summary>
        private class ParallelMeasurementSetupFactory : IDoWorkInterface<string, MeasurementModule>
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public MeasurementModule DoWork(string name)
            {
                Assembly modDLL;
                Type[] moduleDLLTypes;
                int j;
                Type typeMod;

                modDLL = Assembly.LoadFrom(name);

                moduleDLLTypes = modDLL.GetTypes();

                for (j = 0; j < moduleDLLTypes.Length; j++)
                {
                    typeMod = moduleDLLTypes[j];

                    if (typeMod.IsDefined(typeof(MeasurementModuleAttribute), true) && typeof(MeasurementModule).IsAssignableFrom(typeMod))
                    {
                        // Checked after the attribute test, but it has the same effect as the
                        // sequential loop: abstract types are skipped and the search goes on.
                        if (typeMod.IsAbstract)
                            continue;

                        // create simple instance of the module class
                        return (MeasurementModule)Activator.CreateInstance(typeMod);
                    }
                }

                // Returned when the DLL has no qualifying type.
                return null;

            }
        }
    }
}
