/*
 * Keeps one process-wide catalogue of activity instances, built by reflection over activity
 * assemblies, plus a sorted list of the property types those activities use. Reload scans the
 * program folder for DLLs named "Activities.*", adds the registered extended DLL paths, loads them
 * through the assembly load service and instantiates each concrete Activity subclass. The
 * extended-path methods edit the shared path set and force a Reload only when the set changed.
 * LoadActivitiesRuntime merges one already loaded assembly without clearing anything. The list,
 * the type list and the path set are read and written under _loadLock, and the Reloaded and
 * ChangeActivityList events report changes.
 */
using VALVINOR.Core;
using VALVINOR.Engine;
using VALVINOR.Engine.Abstractions;
using VALVINOR.Engine.Enums;
using VALVINOR.Extensions;
using VALVINOR.Logic;
using VALVINOR.Properties;
using VALVINOR.Types;
using NLog;
using ObsaNex.Assemblies;
using QLicense;
using Splat;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

#nullable enable
namespace VALVINOR.Core
{
    /// <summary>
    /// Менеджер активностей
    /// </summary>
    public static class ActivityManager
    {
        /// <summary>
        /// Объект блокирующий потоки во время перезагрузки
        /// </summary>
        private static readonly object _loadLock = new object();

        /// <summary>
        /// Хранит список активностей
        /// </summary>
        private static readonly List<Activity> _activityList = new List<Activity>();

        /// <summary>
        /// Distinct non-enum property types gathered from the loaded activities and sorted by their
        /// Representation() text after each load; a new sorted list replaces the old one rather
        /// than being sorted in place.
        /// </summary>
        public static List<Type> Types { get; private set; } = new List<Type>();

        /// <summary>
        /// Extra activity DLL paths registered through AddExtendedActivites; as a HashSet it counts
        /// each path once, and a forced Reload loads these after the "Activities." files from the
        /// program folder.
        /// </summary>
        private static readonly HashSet<string> _extendedDllFullPaths = new HashSet<string> { };

        /// <summary>
        /// Список всех активностей
        /// </summary>
        public static List<Activity> List
        {
            get
            {
                // Monitor locks are re-entrant, so code already holding _loadLock (Reload,
                // FindActivity, SerializableTypes) can read this property without deadlocking; the
                // caller receives the live list itself, not a copy.
                lock (_loadLock)
                {
                    return _activityList;
                }
            }
        }

        /// <summary>
        /// Список сериализируемых типов на основе активностей
        /// </summary>
        public static List<Type> SerializableTypes
        {
            get
            {
                // A new list is built on each call and seeded with the four step types, so these
                // are present even when no activity is loaded.
                var list = new List<Type>();

                list.Add(typeof(StepPropertyValue));
                list.Add(typeof(ExecutableStep));
                list.Add(typeof(CommentStep));
                list.Add(typeof(UnresolvedStep));

                lock (_loadLock)
                {
                    // Adds each non-interface property type (enums included) once; the
                    // FirstOrDefault check keeps duplicates out, so two activities that share a
                    // property type contribute it a single time.
                    foreach (var item in List)
                        foreach (var prop in item.Properties)
                            if (prop.Type != null && (prop.Type.IsEnum || !prop.Type.IsInterface) && list.FirstOrDefault(typeItem => typeItem.Equals(prop.Type)) == null)
                                list.Add(prop.Type);
                }

                return list;
            }
        }

        public static void Reload(bool isStrong = false)
        {
            // The service is resolved before the lock is taken; a null result stops the reload
            // with NullReferenceException before anything is cleared.
            var assemblyloaderService = Locator.Current.GetRequiredService<IAssemblyLoadContextService>() ?? throw new NullReferenceException("IAssemblyLoadContextService");
            lock (_loadLock)
            {
                // Without isStrong the load runs only once: a non-empty list returns early here,
                // and in that case Reloaded is not raised.
                if (!isStrong && List.Any())
                    return;
                List.Clear();
                Types.Clear();

                var fileList = new List<string>();

                // Only DLLs directly in the executing assembly's folder whose file names begin
                // with "Activities." are picked; subfolders are not searched.
                var files = Directory.EnumerateFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "*.dll")
                    .Where(file => Path.GetFileName(file).StartsWith("Activities."));
                fileList.AddRange(files);
                fileList.AddRange(_extendedDllFullPaths);

                var loadedAssemblies = new List<Assembly>();
                foreach (var file in fileList)
                {
                    try
                    {
                        // A file that fails to load is skipped without notice and the remaining
                        // files still load.
                        var activityAssembly = assemblyloaderService.LoadAssemblyFromFile(file);
                        loadedAssemblies.Add(activityAssembly);
                    }
                    catch (Exception ex)
                    {
                    }
                }
                // The assembly that defines Activity goes first, so its built-in activities come
                // before plug-in activities in List.
                loadedAssemblies.Insert(0, typeof(Activity).Assembly);

                var activityTypes = new List<Type>();
                foreach (var activityAssembly in loadedAssemblies)
                {
                    try
                    {
                        // If GetTypes throws for one assembly, none of its types are taken, but
                        // the other assemblies are still scanned.
                        var libtypes = activityAssembly.GetTypes();
                        if (libtypes != null)
                        {
                            foreach (Type activeType in libtypes)
                            {
                                // Only concrete types deriving from Activity qualify; Activity
                                // itself is excluded.
                                if (!activeType.IsAbstract && typeof(Activity).IsAssignableFrom(activeType) && activeType != typeof(Activity))
                                {
                                    activityTypes.Add(activeType);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
                foreach (var activeType in activityTypes)
                {
                    try
                    {
                        // A public parameterless constructor is required: without one,
                        // GetConstructor returns null, the Invoke call throws, and that type is
                        // left out while the others still load.
                        var newActivity = activeType.GetConstructor(new Type[0]).Invoke(null) as Activity;

                        // No FullName check is made here, unlike in LoadActivitiesRuntime, because
                        // the list was cleared above.
                        List.Add(newActivity);

                        // Добавляем уникальные типы используемые в активности в список типов
                        foreach (var prop in newActivity.Properties)
                            if (prop.Type != null && !Types.Contains(prop.Type) && !prop.Type.IsEnum)
                                Types.Add(prop.Type);
                    }
                    catch (Exception ex)
                    {
                    }
                }
                // sort the type collection
                Types = Types.OrderBy(x => x.Representation()).ToList();
            }

            // Raised after the lock is released and with a null sender, so handlers can call back
            // into ActivityManager.
            Reloaded?.Invoke(null, EventArgs.Empty);
        }
        /// <summary>
        /// Merges the activities of one already loaded assembly into the existing catalogue without
        /// clearing it; the type scan runs before the lock is taken.
        /// </summary>
        public static void LoadActivitiesRuntime(Assembly assembly)
        {
            var activityTypes = new List<Type>();

            try
            {
                var libtypes = assembly.GetTypes();
                if (libtypes != null)
                {
                    foreach (var activeType in libtypes)
                    {
                        if (!activeType.IsAbstract && typeof(Activity).IsAssignableFrom(activeType) && activeType != typeof(Activity))
                        {
                            activityTypes.Add(activeType);
                        }
                    }
                }
            }
            catch (Exception _)
            {
            }

            lock (_loadLock)
            {
            foreach (var activeType in activityTypes)
            {
                try
                {
                    var newActivity = activeType.GetConstructor(new Type[0]).Invoke(null) as Activity;
                    // An activity whose FullName is already listed is not added again, yet its
                    // property types are still merged into Types.
                    if (!List.Exists(x => x.FullName.Equals(newActivity.FullName)))
                        List.Add(newActivity);

                    // Добавляем уникальные типы используемые в активности в список типов
                    foreach (var prop in newActivity.Properties)
                        if (prop.Type != null && !Types.Contains(prop.Type) && !prop.Type.IsEnum)
                            Types.Add(prop.Type);
                }
                catch (Exception _)
                {
                }
            }
            // sort the type collection
            Types = Types.OrderBy(x => x.Representation()).ToList();
            }
            // обновляем UI дата_грида для активностей
            ChangeActivityList?.Invoke(null, EventArgs.Empty);
            // ChangeActivityList fires first, then Reloaded, both after the lock is released.
            Reloaded?.Invoke(null, EventArgs.Empty);
        }
        
        /// <summary>
        /// Доабавление расширенных активностей
        /// </summary>
        /// <param name="extendedDllFullPaths">Полный путь к файлам с расширенными активностями</param>
        public static void AddExtendedActivites(IEnumerable<string> extendedDllFullPaths)
        {
            if (extendedDllFullPaths == null)
                throw new ArgumentNullException(nameof(extendedDllFullPaths));

            // Paths are filtered first: only rooted paths that contain "Dependencies" and end in
            // .dll are kept, so an input with no such path returns without changes.
            var appropriate = ExtendedActivitiesPathManager.SelectExtendedActivitiesForPath(extendedDllFullPaths);
            if (appropriate.Count() == 0)
                return;

            var needReload = false;
            lock (_loadLock)
            {
                // Comparing the set size before and after the union shows whether a new path
                // arrived. Example: the set {a.dll} united with {a.dll, b.dll} grows from 1 to 2
                // and reloads, while {a.dll} alone leaves it at 1 and does not reload.
                var lenght = _extendedDllFullPaths.Count();
                _extendedDllFullPaths.UnionWith(appropriate);
                needReload = lenght != _extendedDllFullPaths.Count();
            }

            // Reload is called after this lock is released and takes the lock itself.
            if (needReload)
                Reload(true);
        }

        /// <summary>
        /// Удаление расширенных активностей
        /// </summary>
        /// <param name="extendedDllFullPaths">Полный путь к файлам с расширенными активностями</param>
        public static void RemoveExtendedActivites(IEnumerable<string> extendedDllFullPaths)
        {
            if (extendedDllFullPaths == null)
                throw new ArgumentNullException(nameof(extendedDllFullPaths));

            var needReload = false;
            lock (_loadLock)
            {
                var lenght = _extendedDllFullPaths.Count();
                // Removal is not filtered the way adding is; paths not in the set are ignored, and
                // only a drop in size triggers a reload.
                _extendedDllFullPaths.ExceptWith(extendedDllFullPaths);
                needReload = lenght != _extendedDllFullPaths.Count();
            }

            if (needReload)
                Reload(true);
        }

        /// <summary>
        /// Удаление всех расширенных активностей
        /// </summary>
        public static void RemoveAllExtendedActivity()
        {
            var needReload = false;
            lock (_loadLock)
            {
                // The count is checked before clearing, so an already empty set causes no reload.
                needReload = _extendedDllFullPaths.Count != 0;
                _extendedDllFullPaths.Clear();
            }

            if (needReload)
                Reload(true);
        }

        /// <summary>
        /// Событие полной перезагрузки библиотек с активностями
        /// </summary>
        public static event EventHandler? Reloaded;

        /// <summary>
        /// Событие для того чтобы обновит UI дата_грид для активностей
        /// </summary>
        public static event EventHandler? ChangeActivityList;

        /// <summary>
        /// Поиск активностей
        /// </summary>
        /// <param name="fullName">Полное имя активности</param>
        /// <returns>Найденная активность</returns>
        internal static Activity FindActivity(string fullName)
        {
            lock (_loadLock)
            {
                // The FullName match is exact and case-sensitive; the first matching activity is
                // returned.
                var item = List.Find(a => a.FullName == fullName);
                if (item == null)
                    throw new Exception(string.Format(LocalizedStrings.FindActivity_Exception, fullName));

                return item;
            }
        }

        internal static Activity FindActivity(Type type)
        {
            lock (_loadLock)
            {
                // Only the exact runtime type matches; an activity of a derived type is not found
                // by its base type.
                var item = List.Find(a => a.GetType().Equals(type));
                if (item == null)
                    throw new Exception("Ошибка при нахождении типа");

                return item;
            }
        }

    }
}
