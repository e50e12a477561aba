using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace FennoTor.Halcon.Utility.Extensions
{
    public static class CompositionExtensions
    {
        /// <summary>
        /// Fills the imports of obj with the parts of the program and of the assemblies in the
        /// program's folder.
        /// </summary>
        public static void ComposePartsSelf(this object obj)
        {
            AggregateCatalog catalog = new AggregateCatalog(
                new AssemblyCatalog(typeof(CompositionExtensions).Assembly),
                new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory));
            CompositionContainer container = new CompositionContainer(catalog);
            container.ComposeParts(obj);
        }
    }
}
