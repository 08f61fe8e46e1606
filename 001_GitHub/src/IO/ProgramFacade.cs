/*
 * MEF-exported IProgram returning AppContext.BaseDirectory, the directory the application's
 * assemblies load from.
 */
namespace GitHub.IO {
    using System;
    using System.ComponentModel.Composition;

    [Export(typeof(IProgram))]
    public class ProgramFacade : IProgram {
        public string ExecutingAssemblyDirectory {
            get { return AppContext.BaseDirectory; }
        }
    }
}
