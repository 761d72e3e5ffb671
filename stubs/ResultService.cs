// Stand-in for the host's result calculation: holds the result trees of the sessions it is given
// and recalculates them by clearing their results' recalculation flags.
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;


namespace Brimerel.MIP.Stubs
{
    public class ResultTreeNode : IResultTreeNode
    {
        public Guid Id { get; } = Guid.NewGuid();
        public double Value { get; set; }
        public bool NeedsRecalculation { get; set; }
    }

    public class ResultTree : List<IResultTreeNode>, IResultTree
    {
    }

    [Export(typeof(IResultService))]
    public class ResultService : IResultService
    {
        private readonly Dictionary<Guid, IResultTree> _results = new Dictionary<Guid, IResultTree>();

        public event EventHandler<IResultTreeNode> CalculationReady;
        public event EventHandler<IResultTree> CalculationsUpdated;

        public void AddSession(Session session, IResultTree results)
        {
            _results[session.Id] = results;
        }

        public RecalculateResponse RecalculateResults(Session session, Guid requesterId, bool forceFullRecalc, bool bypassActualCalculation)
        {
            var tree = _results[session.Id];
            var recalculated = tree.Where(n => forceFullRecalc || n.NeedsRecalculation).ToList();
            foreach (var node in recalculated)
            {
                if (!bypassActualCalculation)
                {
                    node.NeedsRecalculation = false;
                }
                CalculationReady?.Invoke(this, node);
            }
            CalculationsUpdated?.Invoke(this, tree);
            return new RecalculateResponse { RecalculatedIds = recalculated.Select(n => n.Id).ToList() };
        }

        public IEnumerable<Guid> GetItemsToRecalculate(Session session, Guid requesterId)
        {
            return _results[session.Id].Where(n => n.NeedsRecalculation).Select(n => n.Id).ToList();
        }

        public bool StepRemoveNeedsRecalculation(Session session, Guid requesterId)
        {
            return _results[session.Id].Any(n => n.NeedsRecalculation);
        }

        public SummaryResponse GetSummary(Session session, IResultTree resultTree, ICollection<Guid> excludedIds)
        {
            var values = resultTree.Where(n => excludedIds == null || !excludedIds.Contains(n.Id)).Select(n => n.Value).ToList();
            return new SummaryResponse { Count = values.Count, Mean = values.DefaultIfEmpty().Average() };
        }

        public IResultTree GetResultForSession(Session session)
        {
            return _results[session.Id];
        }
    }
}
