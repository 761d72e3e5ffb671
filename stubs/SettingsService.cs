// Stand-in for the host's curve and k-factor storage: keeps both in memory.
using Brimerel.MIP.Platform.Domain;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;


namespace Brimerel.MIP.Stubs
{
    [Export(typeof(ISettingsService))]
    public class SettingsService : ISettingsService
    {
        private readonly List<Curve> _curves = new List<Curve>();
        private readonly List<KFactor> _kFactors = new List<KFactor>();

        public event EventHandler<Curve> CurvesUpdated;
        public event EventHandler<KFactor> KFactorsUpdated;

        public Curve AddCurve(Curve curve)
        {
            _curves.Add(curve);
            CurvesUpdated?.Invoke(this, curve);
            return curve;
        }

        public IList<Curve> GetCompatibleCurves(MeasurementSuperTechnologyType technologyType, InstrumentType instrumentType)
        {
            return _curves.Where(c => c.TechnologyType == technologyType && c.InstrumentType == instrumentType).ToList();
        }

        public IList<Curve> GetCurvesOfType(CurveType type)
        {
            return _curves.Where(c => c.Type == type).ToList();
        }

        /// <summary>
        /// Throws for a curve it does not hold, as a device that does not recognise the call does.
        /// </summary>
        public bool DeleteCurve(Guid curveId)
        {
            var curve = _curves.Single(c => c.Id == curveId);
            _curves.Remove(curve);
            CurvesUpdated?.Invoke(this, curve);
            return true;
        }

        public bool CanDeleteCurve(Guid curveId)
        {
            return _curves.Any(c => c.Id == curveId);
        }

        public IEnumerable<KFactor> GetKFactors()
        {
            return _kFactors.ToList();
        }

        public void AddKFactor(KFactor kFactor)
        {
            _kFactors.Add(kFactor);
            KFactorsUpdated?.Invoke(this, kFactor);
        }
    }
}
