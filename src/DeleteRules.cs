using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Text.RegularExpressions;

namespace DeleteRules
{
    internal class DeleteRules
    {
        #region Variables

        /// <summary>
        /// Every read goes through getInstance, which returns at once after the first successful
        /// attach or launch. It throws if neither an attach nor a launch succeeds, so any use of
        /// app can raise that exception.
        /// </summary>
        private Inventor.Application app
        {
            get
            {
                if (!getInstance())
                    throw new Exception("Cannot get inventor instance.");
                else
                    return inventorApp;
            }
            // The setter is never called. Inventor is obtained only through the getter.
            set { app = value; }
        }
        private Inventor.Application inventorApp = null;
        private Inventor.ApplicationAddIn iLogic = null;

        #endregion Variables

        #region Constructors

        /*
        * Constructor
        */
        public DeleteRules()
        {
            // Get iLogic add in
            foreach (Inventor.ApplicationAddIn item in app.ApplicationAddIns)
            {
                // The first add-in whose display name contains "iLogic" is used. If none matches,
                // the iLogic field remains null.
                if (item.DisplayName.Contains("iLogic"))
                {
                    // iLogic has been found, activated and return
                    if (!item.Activated)
                        item.Activate();
                    this.iLogic = item;
                    break;
                }
            }
        }

        #endregion Constructors

        #region Methods

        /*
         * Create a new instance of Inventor and make it visible.
         */
        private bool newInstance()
        {
            try
            {
                // Create a new instance of Inventor through its ProgID. This starts a new Inventor
                // process. Any failure here is reported as false rather than thrown, and the getter
                // above turns that false into an exception.
                inventorApp = (Inventor.Application)Microsoft.VisualBasic.Interaction.CreateObject("Inventor.Application");

                // Always set Inventor Visible, the application must not have every
                // document open not visible. Can't currently be done in an iLogic rule.
                inventorApp.Visible = true;
            }
            catch
            {
                Console.WriteLine("Cannot instantiate Inventor instance.");
                return false;
            }

            // Inventor UI appears to take quite some time to initialize, otherwise opening any kind
            // of UI elements might crash Inventor instance.
            Thread.Sleep(60000);

            // This is printed only after the fixed 60 second wait, so a fresh launch always costs
            // at least a minute before any file is touched.
            Console.WriteLine("Inventor instantiated.");
            return true;
        }

        /**
         * Gets the Inventor instance or creates a new one.
         */
        private bool getInstance()
        {
            if (inventorApp != null)
                return true;

            // Try to use already running instance
            try
            {
                // This attaches to an Inventor already registered as running. It throws when none
                // is registered, and that falls through to launching a new copy.
                inventorApp = (Inventor.Application)Marshal.GetActiveObject("Inventor.Application");
            }
            catch
            {
                Console.WriteLine("Cannot connect to running Inventor instance. Instantiating a new copy, give it a minute...");
                return newInstance();
            }

            Console.WriteLine("Connected to Inventor.");
            return true;
        }

        /*
         * Delete a rule from all matching files in the directory of path and call for each 
         * subfolder of path.
         */
        public void deleteRules(string path, string rule, string extensionPattern)
        {
            // Only this overload checks the path. The list overload relies on Main having already
            // kept only existing directories.
            if (!Directory.Exists(path))
            {
                Console.Error.WriteLine("Invalid path");
                return;
            }

            // See if this path contains any other folders
            foreach (string subDirectory in Directory.GetDirectories(path))
            {
                // Discard directories that have Inventor files in them that shouldn't be updated.
                if (!subDirectory.Contains("OldVersions"))
                {
                    // Call function recursively on subfolder paths
                    deleteRules(subDirectory, rule, extensionPattern);
                }
            }

            // Get all files in this directory
            string[] files = Directory.GetFiles(path);

            // Tell Inventor to automatically answer all dialogues it may open.
            app.SilentOperation = true;
            // The regex is tested against the full path, not just the file name, so a folder name
            // earlier in the path can also produce a match.
            foreach (string filePath in files)
            {
                // Check if the file matches the pattern
                if (Regex.IsMatch(filePath, extensionPattern))
                {
                    Console.WriteLine("Deleting rule:'" + rule +
                        "' from file:'" + filePath + "'");

                    // Open the part
                    Inventor._Document doc = app.Documents.Open(filePath, false);

                    // Bad code is bad
                    if (doc is Inventor.PartDocument)
                    {
                        ((dynamic)iLogic.Automation).DeleteRule(doc as Inventor.PartDocument, rule);
                    }
                    else if (doc is Inventor.AssemblyDocument)
                    {
                        ((dynamic)iLogic.Automation).DeleteRule(doc as Inventor.AssemblyDocument, rule);
                    }
                    else if (doc is Inventor.DrawingDocument)
                    {
                        ((dynamic)iLogic.Automation).DeleteRule(doc as Inventor.DrawingDocument, rule);
                    }

                    // Update the part
                    doc.Update();

                    // Save changes
                    doc.Save();

                    // Close the part
                    doc.Close();
                }
            }

            // Restore normal behavior
            app.SilentOperation = false;
        }

        /*
         * Delete rules from all files in the given directory and all of its subdirectories
         * whose names end with one of the given extensions.
         */
        public void deleteRules(string path, List<string> rules, List<Extension> extensions)
        {
            // See if this path contains any other folders
            foreach (string subDirectory in Directory.GetDirectories(path))
            {
                // Discard directories that have Inventor files in them that shouldn't be updated.
                if (!subDirectory.Contains("OldVersions"))
                {
                    // Call function recursively on subfolder paths
                    deleteRules(subDirectory, rules, extensions);
                }
            }

            // Get all files in this directory
            string[] files = Directory.GetFiles(path);

            // Tell Inventor to automatically answer all dialogues it may open.
            app.SilentOperation = true;
            // Subdirectories are handled before this directory's files. Each call therefore sets
            // SilentOperation back to false before its parent sets it to true again. If an
            // exception is thrown, the flag is left at true.
            foreach (string filePath in files)
            {
                // A file is handled by the first extension it matches. The break below stops
                // further extensions, so a type given twice on the command line never opens the
                // same file twice.
                foreach (Extension e in extensions)
                {
                    // Check if the file has this extension
                    if (filePath.EndsWith(e.value))
                    {
                        // Open the part
                        Inventor._Document doc = app.Documents.Open(filePath, false);
                        // The file is opened, updated, saved and closed once for the whole rule
                        // list, not once per rule.
                        foreach (string rule in rules)
                        {
                            Console.WriteLine("Deleting rule:'" + rule +
                                "' from file:'" + filePath + "'");

                            // Bad code is bad
                            if (doc is Inventor.PartDocument)
                            {
                                ((dynamic)iLogic.Automation).DeleteRule(doc as Inventor.PartDocument, rule);
                            }
                            else if (doc is Inventor.AssemblyDocument)
                            {
                                ((dynamic)iLogic.Automation).DeleteRule(doc as Inventor.AssemblyDocument, rule);
                            }
                            else if (doc is Inventor.DrawingDocument)
                            {
                                ((dynamic)iLogic.Automation).DeleteRule(doc as Inventor.DrawingDocument, rule);
                            }

                        }

                        // Update the part
                        doc.Update();

                        // Save changes
                        doc.Save();

                        // Close the part
                        doc.Close();

                        // The file has probably been clobbered at this point
                        break;
                    }
                }
            }

            // Restore normal behavior
            app.SilentOperation = false;
        }

        #endregion Methods

        #region Main

        /// <summary>
        /// Arguments are read left to right as a small state machine. -t and -r each consume the
        /// next argument as their value.
        /// </summary>
        public static void Main(string[] args)
        {
            // Constants
            List<Extension> extensions = new List<Extension>(4);

            // Values
            List<string> rules = new List<string>();
            List<string> paths = new List<string>();

            try
            {
                // Interpret arguments
                State state = State.NONE;
                foreach (string arg in args)
                {
                    switch (state)
                    {
                        // The type names are matched case-sensitively. Any unknown type aborts the
                        // run before Inventor is contacted.
                        case State.TYPE:
                            switch (arg)
                            {
                                case "ipt": extensions.Add(Extension.IPT); break;
                                case "iam": extensions.Add(Extension.IAM); break;
                                case "idw": extensions.Add(Extension.IDW); break;
                                case "dwg": extensions.Add(Extension.DWG); break;
                                default:
                                    Console.WriteLine("Unrecognised extension: " + arg);
                                    printUsage();
                                    return;
                            }

                            state = State.NONE;
                            break;
                        case State.RULE:
                            // Rule names are taken verbatim. Duplicates are kept, so the same rule
                            // is deleted once per occurrence from each file.
                            rules.Add(arg);
                            state = State.NONE;
                            break;
                        default:
                            // Option names are compared exactly. A trailing -t or -r with no value
                            // leaves the state unconsumed and is silently ignored.
                            if (arg.Equals("-t") || arg.Equals("--type"))
                            {
                                state = State.TYPE;
                            }
                            else if (arg.Equals("-r") || arg.Equals("--rule"))
                            {
                                state = State.RULE;
                            }
                            else if (arg.Equals("-h") || arg.Equals("--help"))
                            {
                                printUsage();
                                return;
                            }
                            else if (rules.Count == 0 || extensions.Count == 0)
                            {
                                // Bare arguments not processed in the above cases are invalid.
                                printUsage();
                                return;
                            }
                            else if (Directory.Exists(arg))
                            {
                                // Paths that do not exist are dropped with a message. They are not
                                // treated as errors.
                                paths.Add(arg);
                            }
                            else
                            {
                                Console.WriteLine("Invalid path. Ignoring: " + arg);
                            }
                            break;
                    }
                }

                // When every given path was invalid, usage is printed and Inventor is never
                // contacted.
                if (paths.Count == 0)
                {
                    // Must have at least one valid path to process
                    printUsage();
                    return;
                }

                // Create system instance
                DeleteRules sys = new DeleteRules();

                // Echo parsed choices.
                Console.Write("Rule names are: ");
                // This echo runs after the constructor, so connecting to Inventor or launching it,
                // with the minute's wait, happens before the choices are shown.
                foreach (string rule in rules)
                {
                    Console.WriteLine("    " + rule);
                }

                Console.WriteLine();
                Console.Write("Extensions targeted are: ");
                foreach (Extension extension in extensions)
                {
                    Console.WriteLine("    " + extension.value);
                }

                Console.WriteLine();

                // Delete specified rules from specified files in given path & any subdirs.
                foreach (string path in paths)
                {
                    sys.deleteRules(path, rules, extensions);
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a failed Inventor connection, ends up here. It is
                // printed to stderr and the process still returns normally.
                Console.Error.WriteLine(ex);
            }
        }

        /**
         * Prints usage information to std out.
         */
        private static void printUsage()
        {
            Console.Out.WriteLine("NAME:");
            Console.Out.WriteLine("    DeleteRules.exe - Delete iLogic rules in bulk from Autodesk Inventor files");
            Console.Out.WriteLine();
            Console.Out.WriteLine("SYNOPSIS:");
            Console.Out.WriteLine("    DeleteRules.exe OPTIONS... PATH...");
            Console.Out.WriteLine();
            Console.Out.WriteLine("DESCRIPTION:");
            Console.Out.WriteLine("    This script recursively searches the given paths for files of the given types. Any iLogic rules with the provided names will be removed from all matching files.");
            Console.Out.WriteLine("    Files in directories called 'OldVersions' (case sensitive) are omitted.");
            Console.Out.WriteLine();
            Console.Out.WriteLine("    This tool was compiled against the Autodesk Inventor 2011 API and is not guaranteed to work on any other version of Inventor.");
            Console.Out.WriteLine();
            Console.Out.WriteLine("OPTIONS:");
            Console.Out.WriteLine("    -t, --type {ipt|iam|idw|dwg}");
            Console.Out.WriteLine("       The inventor file types to delete rules from. At least one type must be specified.");
            Console.Out.WriteLine("    -r, --rule RULE");
            Console.Out.WriteLine("       The name of the rule to be deleted. At least one rule name must be provided.");
            Console.Out.WriteLine("    -h, --help");
            Console.Out.WriteLine("       Display this usage information and exit.");
            Console.Out.WriteLine();
            Console.Out.WriteLine("AUTHOR:");
            Console.Out.WriteLine("    Written by ElneFen");
            Console.Out.WriteLine();
            Console.Out.WriteLine("COPYRIGHT:");
            Console.Out.WriteLine("    Copyright © 2012 ElneFen");
            Console.Out.WriteLine("    This software is provided as is with NO WARRANTY to the extent permitted by law.");
            Console.Out.WriteLine();
        }

        #endregion Main

        /**
         * Java-esque enumeration.
         */
        public class Extension
        {
            /// <summary>
            /// These four are the only instances, because the constructor is private. Because of
            /// that, reference equality is enough to compare them.
            /// </summary>
            public static readonly Extension IPT = new Extension(".ipt"),
                IAM = new Extension(".iam"),
                IDW = new Extension(".idw"),
                DWG = new Extension(".dwg");

            /// <summary>
            /// This holds the suffix with its leading dot, as matched by EndsWith. That comparison
            /// is case-sensitive, so a file ending in ".IPT" does not match ".ipt".
            /// </summary>
            public string value { get; private set; }

            private Extension(string value)
            {
                this.value = value;
            }
        }

        /**
         * Argument parsing state.
         */
        private enum State
        {
            /// <summary>
            /// NONE means the next argument is an option or a path. TYPE and RULE mean the next
            /// argument is the value for -t or -r.
            /// </summary>
            NONE, TYPE, RULE
        };
    }
}
