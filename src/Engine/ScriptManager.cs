/*
 * Compiles the .cs files in the Scripts folder into in-memory assemblies at run time and keeps one
 * instance of each Script subclass per file in Scripts, keyed by file name. The constructor must
 * run before any compile, because it builds the shared compiler settings and starts a FileWatcher
 * that recompiles a file when it changes. Compile logs errors through Logger. On success it hands
 * the new instances to an alarm that disposes the file's old scripts and starts the new ones.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Reflection;
using Microsoft.CSharp;
using NowherePatrol.Entities;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using NowherePatrol.Engine;

namespace NowherePatrol.Engine
{
	public class ScriptManager
	{
		private static CSharpCodeProvider Provider;
		
		private static CompilerParameters Params;
		
		private FileWatcher fwatcher;
		
		private static bool initialize;
		
		private static bool compiled;
		
		private static Action<string> Logger = Console.WriteLine;
		
		public static Dictionary<string, List<Script>> Scripts = new Dictionary<string, List<Script>>();

		public static Boolean LOADED() {
			if (!initialize) {
				initialize = true;
				Files(Environment.CurrentDirectory + "/Scripts/");
			}

			// Scripts only fills when the swap alarm fires, at least one update after the compile,
			// so compiled lets this report true as soon as any compile has succeeded.
			return Scripts.Count > 0 || compiled;
		}

		public ScriptManager()
		{
			// Constructing again makes the next LOADED call recompile the whole folder.
			initialize = false;
			
			Provider = new CSharpCodeProvider();
			
			Params = new CompilerParameters
			{
				GenerateInMemory = true,
				GenerateExecutable = false
			};

			// A script may use public types from the assemblies that hold these types; a type from
			// any other assembly fails to compile.
			Params.ReferencedAssemblies.AddRange
				(new string[] {
					typeof(FP).Assembly.Location,
					typeof(Entities.Player).Assembly.Location,
					typeof(Game1).Assembly.Location,
					typeof(StringExtensions).Assembly.Location,
					typeof(SpriteBatch).Assembly.Location,
			 		typeof(Enumerable).Assembly.Location,
			 		typeof(Stack<>).Assembly.Location});
			
			var fs = new FileWatcher((file) => Compile(file));

		}
		
		private static void Compile(string _path) {
			var path = new FileInfo(_path);

			try
			{
				using (var fileStream = new FileStream(path.FullName, FileMode.Open))
				{
					Action p = null;
					
					var reader = new StreamReader(fileStream);
					
					// Splitting on the platform newline and rejoining with \n converts line
					// endings without changing the line count, so the logged error lines match the
					// file.
					var lines = reader.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
					
					CompilerResults results = Provider.
						CompileAssemblyFromSource(Params, new[] { string.Join("\n", lines) });
					
					var errors = results.Errors;
					
					if (errors.HasErrors)
					{
						for (int i = 0; i < errors.Count; i++)
						{
							var err = errors[i];
							Logger.Invoke(string.Format("Line: {0} Column: {1}\nError: {2}", err.Line, err.Column, err.ErrorText));
						}
						if (p == null) p = delegate {
							reader.Close();
							fileStream.Close();
						};
						Alarm.addFromFrames(p, 1);
						return;
					}
					
					Assembly asbly = results.CompiledAssembly;

					var newScripts = new List<Script>();
					
					asbly.GetTypes().Where(type => type.IsSubclassOf(typeof(Script))).ToList().ForEach(script => {
					                                                                                   	// Only the first public constructor is invoked, with
					                                                                                   	// no arguments. If it needs arguments, Invoke
					                                                                                   	// throws, the catch logs the message, and the file
					                                                                                   	// keeps its old scripts because no swap alarm is
					                                                                                   	// queued.
					                                                                                   	var s = (Script)script.GetConstructors()[0].Invoke(null);
					                                                                                   	                                s.Name = script.Name;
					                                                                                   	                                s.PathName = path.Name;
					                                                                                   	                                newScripts.Add(s);
					                                                                                   });
										
					compiled = true;
					
					// Putting the swap off to an alarm runs Dispose and Start on the thread that
					// updates alarms, not on the watcher's thread. The scripts to dispose are looked
					// up at the swap, so two compiles of one file before a frame both swap in turn.
					Alarm.addFromFrames(() => {
					                   	var oldScripts = Scripts.ContainsKey(path.Name) ? Scripts[path.Name] : new List<Script>();
					                   	oldScripts.ForEach(script => script.Dispose());
					                   	newScripts.ForEach(script => script.Start());
					                   	
					                   	Scripts[path.Name] = newScripts;
					                   	
					                   	reader.Close();
					                   	fileStream.Close();
					                   }, 1);
				}
			}
			catch (Exception ex)
			{
				// A file that cannot be opened or read also ends here, with only the message
				// logged.
				Logger.Invoke(ex.Message);
			}
		}
		
		private static void Files(string directory)
		{
			DirectoryInfo dir = new DirectoryInfo(directory);
			// A file that fails does not stop the rest, since Compile returns or catches instead
			// of throwing.
			foreach (var file in dir.GetFiles("*.cs"))
			{
				Compile(file.FullName);
			}
		}
	}
}
