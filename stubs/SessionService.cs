// Stand-in for the host's session store: keeps the disabled state of result ids in memory.
using Brimerel.MIP.Platform.Domain;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;


namespace Brimerel.MIP.Stubs
{
    [Export(typeof(ISessionService))]
    public class SessionService : ISessionService
    {
        private readonly HashSet<Guid> _disabled = new HashSet<Guid>();

        /// <summary>
        /// Answers whether any of the given results changed state.
        /// </summary>
        public bool SetResultDisable(Session session, List<Guid> resultIds, bool disabled)
        {
            var changed = false;
            foreach (var id in resultIds)
            {
                changed |= disabled ? _disabled.Add(id) : _disabled.Remove(id);
            }
            return changed;
        }

        public bool IsDisabled(Guid resultId)
        {
            return _disabled.Contains(resultId);
        }
    }
}
