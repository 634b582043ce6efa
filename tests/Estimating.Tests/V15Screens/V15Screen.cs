using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Loader;
using Estimating.Tests.V15Data;
using FendeVio.UIFramework.Dialogs;

namespace Estimating.Tests.V15Screens
{
    /// <summary>
    /// What the v15 dialogs' view models need to run here, where WPF does not exist: the WPF MessageBox
    /// enums (<see cref="NoWpfOnThisMachine"/>) and PresentationCore's CommandManager, which MvvmLight's WPF
    /// RelayCommand tells when a command's state changes (here it re-queries nothing).
    /// </summary>
    internal static class V15Screen
    {
        static Assembly presentationCore;

        public static void Install()
        {
            NoWpfOnThisMachine.Install();
            lock (typeof(V15Screen))
            {
                if (presentationCore != null) return;
                presentationCore = Build();
                AssemblyLoadContext.Default.Resolving += (context, name) =>
                    name.Name == "PresentationCore" ? presentationCore : null;
            }
        }

        static Assembly Build()
        {
            var assembly = new PersistedAssemblyBuilder(
                new AssemblyName("PresentationCore") { Version = new Version(4, 0, 0, 0) }, typeof(object).Assembly);
            var module = assembly.DefineDynamicModule("PresentationCore");
            var commandManager = module.DefineType("System.Windows.Input.CommandManager",
                TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
            void Empty(string name, params Type[] parameters)
            {
                var method = commandManager.DefineMethod(name, MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.SpecialName, typeof(void), parameters);
                method.GetILGenerator().Emit(OpCodes.Ret);
            }
            Empty("InvalidateRequerySuggested");
            Empty("add_RequerySuggested", typeof(EventHandler));
            Empty("remove_RequerySuggested", typeof(EventHandler));
            commandManager.CreateType();

            var image = new System.IO.MemoryStream();
            assembly.Save(image);
            image.Position = 0;
            return AssemblyLoadContext.Default.LoadFromStream(image);
        }

        /// <summary>
        /// A message dialog that answers every question with <paramref name="answer"/> (a MessageBoxResult
        /// name, e.g. "Yes") and records what it was shown (method name, then the texts).
        /// </summary>
        public static IMessageDialog Dialog(string answer, List<string> shown)
        {
            var dialog = DispatchProxy.Create<IMessageDialog, RecordingDialog>();
            var recording = (RecordingDialog)(object)dialog;
            recording.Answer = answer;
            recording.Shown = shown;
            return dialog;
        }

        public class RecordingDialog : DispatchProxy
        {
            public string Answer;
            public List<string> Shown;

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                Shown.Add(targetMethod.Name + ": " + string.Join(" | ", args.Select(a => a is Exception ex ? ex.ToString() : Convert.ToString(a))));
                return targetMethod.ReturnType == typeof(void) ? null : Enum.Parse(targetMethod.ReturnType, Answer);
            }
        }
    }
}
