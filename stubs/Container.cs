// Stand-in for the host's container: hands the given service stand-ins to MEF and resolves them
// for the facades' container constructors.
using Brimerel.MIP.Platform.Domain;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;


namespace Brimerel.MIP.Stubs
{
    public class Container : IContainer
    {
        private readonly CompositionContainer _container = new CompositionContainer();

        public Container(params object[] exportedParts)
        {
            _container.ComposeParts(exportedParts);
        }

        public T GetExportedValue<T>()
        {
            return _container.GetExportedValue<T>();
        }
    }
}
