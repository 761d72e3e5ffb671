// Stand-ins for the host's audit trail, instrument and entity copier services: the facades only
// need them to resolve, and call nothing on them.
using Brimerel.MIP.Platform.Domain;
using System.ComponentModel.Composition;


namespace Brimerel.MIP.Stubs
{
    [Export(typeof(IAuditTrailService))]
    public class AuditTrailService : IAuditTrailService
    {
    }

    [Export(typeof(IInstrumentService))]
    public class InstrumentService : IInstrumentService
    {
    }

    [Export(typeof(IEntityCopier))]
    public class EntityCopier : IEntityCopier
    {
    }
}
