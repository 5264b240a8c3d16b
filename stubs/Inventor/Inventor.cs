// Stand-in for Autodesk Inventor and its iLogic add-in, a CAD host that can't run here.
// It holds only the members DeleteRules calls. A document is a plain text file holding the
// names of its iLogic rules, one a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Inventor
{
    /// <summary>
    /// The Inventor application, with the iLogic add-in as its only add-in.
    /// </summary>
    [ProgId("Inventor.Application")]
    public class Application
    {
        public List<ApplicationAddIn> ApplicationAddIns { get; } = new List<ApplicationAddIn> { new ApplicationAddIn() };
        public bool Visible { get; set; }
        public bool SilentOperation { get; set; }
        public Documents Documents { get; } = new Documents();
    }

    /// <summary>
    /// The iLogic add-in; its automation object is there once it is activated.
    /// </summary>
    public class ApplicationAddIn
    {
        private readonly iLogicAutomation automation = new iLogicAutomation();

        public string DisplayName { get; } = "iLogic";
        public bool Activated { get; private set; }
        public object Automation
        {
            get { return Activated ? automation : null; }
        }

        /*
         * Starts the add-in.
         */
        public void Activate()
        {
            Activated = true;
        }
    }

    /// <summary>
    /// What iLogic's automation object offers to other programs.
    /// </summary>
    public class iLogicAutomation
    {
        /*
         * Removes the named rule from an open document; a rule it does not hold is left alone.
         */
        public void DeleteRule(_Document document, string ruleName)
        {
            document.rules.Remove(ruleName);
        }
    }

    /// <summary>
    /// Opens documents.
    /// </summary>
    public class Documents
    {
        /*
         * Opens the file at path as the document type its extension names.
         */
        public _Document Open(string path, bool openVisible)
        {
            switch (Path.GetExtension(path))
            {
                case ".ipt": return new PartDocument(path);
                case ".iam": return new AssemblyDocument(path);
                case ".idw":
                case ".dwg": return new DrawingDocument(path);
                default: throw new ArgumentException("Not an Inventor file: " + path);
            }
        }
    }

    /// <summary>
    /// An open document: its rules in memory until it is saved.
    /// </summary>
    public class _Document
    {
        private readonly string path;
        internal List<string> rules;

        internal _Document(string path)
        {
            this.path = path;
            rules = new List<string>(File.ReadAllLines(path));
        }

        /*
         * Rebuilds the document; a list of rule names has nothing to rebuild.
         */
        public void Update()
        {
        }

        /*
         * Writes the document back to its file.
         */
        public void Save()
        {
            File.WriteAllLines(path, rules);
        }

        /*
         * Closes the document, dropping what was not saved.
         */
        public void Close()
        {
            rules = null;
        }
    }

    public class PartDocument : _Document
    {
        internal PartDocument(string path) : base(path) { }
    }

    public class AssemblyDocument : _Document
    {
        internal AssemblyDocument(string path) : base(path) { }
    }

    public class DrawingDocument : _Document
    {
        internal DrawingDocument(string path) : base(path) { }
    }
}
