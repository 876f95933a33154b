using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Reflection;
using System;
using LORRAVIA.UserInterface;
using static LORRAVIA.UICommandList;
namespace LORRAVIA {

	#region Command Line
	/// <summary>
	/// The Command Line 
	/// </summary>
	public class CommandLineUIC : GenericUIC {

		/// <summary>
		/// The Command Line
		/// </summary>
		protected string _cmd;

		/// <summary>
		/// creating a dictionary of the command type name to the command type. 
		/// The command types are non-abstract GenericUIC types that implement ICommandLineUIC 
		/// and are found in assemblies that reference the assembly of ICommandLineUIC
		/// </summary>
		protected Dictionary<string, Type> _nameToUIC;

		/// <summary>
		/// Constructor for the Command Line
		/// </summary>
		/// <param name="context"> Workspace is the rfc.exe so any CmdLnUIC should have 
		/// only one parameter Workspace defined in the contructor function.</param>
		public CommandLineUIC(Workspace context) : base(context, "") {
			// Maps each command type's short name to its type. Add throws on a duplicate name, so
			// two eligible types with the same Name in different namespaces break construction.
			_nameToUIC = new Dictionary<string, Type>();
			var thisAss = Assembly.GetAssembly(typeof(ICommandLineUIC)).GetName();

			// takes all assemblies in the current App domain that are or depend on the assembly of ICommandLineUIC and
			// picks only the types that derive from GenericUIC (these are Command Line UIC)
			// and are not abstract or is the CommandLineUIC class
			// derives from GenericUIC
			// Implements ICommandLineUIC
			// and has any constructor with only one argument of type Workspace because we don't want to force any extra information.
			// The goal of the UI Command Line is to send the user command to some other UI command that requires no parameter 
			// (because we want to send the command line only).
			// Then, we populate the dictionary only with the above UIC with the type's name as the key.

			foreach (var assLoaded in AppDomain.CurrentDomain.GetAssemblies().Where(x => DoesAssDependOnOtherAss(x, thisAss))) {
				// Only types that Activator.CreateInstance(type, Workspace) can build are kept:
				// concrete GenericUIC types that implement ICommandLineUIC and have a constructor
				// taking only a Workspace. The picker itself is excluded.
				foreach (var type in assLoaded.GetTypes().Where(x => typeof(GenericUIC).IsAssignableFrom(x) && !x.IsAbstract && x != typeof(CommandLineUIC)
                                                                               && x.GetInterfaces().Contains(typeof(ICommandLineUIC))
                                                                               && x.GetConstructors().Any(ctor => {
                                                                                   ParameterInfo[] prms = ctor.GetParameters();
                                                                                   return prms.Length == 1 && prms.First().ParameterType == typeof(Workspace);
                                                                               }))) {

					_nameToUIC.Add(type.Name, type);

				}
			}
		}


		/// <summary>
		/// Check an assembly to see if it is what we are looking or or if it if depended on by an assembly that's 
		/// not the same as the one that we are looking of.
		/// </summary>
		/// <param name="assToCheck">the assembly being inspected to depend on another assembly</param>
		/// <param name="assToCheckFor">The assem bly to check dependency for</param>
		/// <returns></returns>
		static bool DoesAssDependOnOtherAss(Assembly assToCheck, AssemblyName assToCheckFor) {
			// base case
			if (assToCheck.FullName == assToCheckFor.FullName)
				return true;

			// Only direct references are checked, not transitive ones, so an assembly that reaches
			// the interface only through another assembly is skipped.
			if (assToCheck.GetReferencedAssemblies().Any(x => x.FullName == assToCheckFor.FullName)) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// generates a pop up combo box for the UIC Commands 
		/// that were dynamically loaded
		/// </summary>
		/// <param name="parameter">parameter to be loaded</param>
		public override void Execute(object parameter) {
			PopupComboBox popup = new PopupComboBox(Application.Current.MainWindow) {
				Title = "Select a command"
			};
			// Names are listed alphabetically, and the last command run is passed in as the
			// initial choice.
			popup.SetItems(_nameToUIC.Keys.OrderBy(n => n).ToList(), _cmd);
			popup.ShowDialog();

			if (!popup.ModelessResult)
				return;

			// The choice is remembered even if it proves invalid below, so it is offered again
			// next time.
			_cmd = popup.SelectedItem;

			if (string.IsNullOrEmpty(_cmd)) {
				MessageBox.Show("Invalid command: Command is empty");
				return;
			}

			Type cmd;
			bool found = _nameToUIC.TryGetValue(_cmd, out cmd);

			if (!found) {
				MessageBox.Show("Unrecognized command: " + _cmd);
				return;
			}
			try {
				//Create a new instance of the Command line (ie: AxisBaseExtensionCmd).
				GenericUIC cmdToExecute = Activator.CreateInstance(cmd, WorkspaceContext) as GenericUIC;
				if (!cmdToExecute.CanExecute(parameter))
					return;
				cmdToExecute.Execute(parameter);
			} catch (Exception ex) {
				MessageBox.Show(ex.Message);
			}

		}
	}
	#endregion
}
