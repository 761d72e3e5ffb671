/*
 * Declares the platform-level service contracts that the facades depend on, together with the
 * plain data that passes through them: sessions, curves, k-factors, export requests and export
 * results. The settings service answers curve and k-factor queries and raises an event when either
 * changes. GenericEvent wraps an operation's result so that a facade's completion event can carry
 * it to subscribers.
 */
using System;
using System.Collections.Generic;


namespace Brimerel.MIP.Platform.Domain
{
    #region Services

    /// <summary>
    /// The host's container of back-end services, from which the facades' container constructors
    /// resolve their dependencies.
    /// </summary>
    public interface IContainer
    {
        T GetExportedValue<T>();
    }

    public interface ISessionService
    {
        /// <summary>
        /// Returns one bool for the whole id list, not one per id.
        /// </summary>
        bool SetResultDisable(Session session, List<Guid> resultIds, bool disabled);
    }

    public interface ISettingsService
    {
        event EventHandler<Curve> CurvesUpdated;
        event EventHandler<KFactor> KFactorsUpdated;

        Curve AddCurve(Curve curve);
        IList<Curve> GetCompatibleCurves(MeasurementSuperTechnologyType technologyType, InstrumentType instrumentType);
        IEnumerable<KFactor> GetKFactors();
        /// <summary>
        /// Deletion and its check take a curve's id, while the reader settings facade's methods
        /// take the whole Curve.
        /// </summary>
        bool DeleteCurve(Guid curveId);
        bool CanDeleteCurve(Guid curveId);
        IList<Curve> GetCurvesOfType(CurveType type);
    }

    public interface IAuditTrailService
    {
    }

    public interface IInstrumentService
    {
    }

    public interface IEntityCopier
    {
    }

    public interface IReportingService
    {
    }

    #endregion

    #region Data

    /// <summary>
    /// Both the id and the loaded path are set only in the constructor and never change afterwards.
    /// </summary>
    public class Session
    {
        private readonly string _loadedPath;

        public Session(Guid id, string loadedPath)
        {
            Id = id;
            _loadedPath = loadedPath;
        }

        public Guid Id { get; }

        /// <summary>
        /// The path the session was loaded from.
        /// </summary>
        public string GetLoadedPath()
        {
            return _loadedPath;
        }
    }

    public class Curve
    {
        /// <summary>
        /// Each new Curve gets a fresh Id at construction, so two curves with equal fields still
        /// differ, and deletion finds a curve by this Id.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();
        public CurveType Type { get; set; }
        public MeasurementSuperTechnologyType TechnologyType { get; set; }
        public InstrumentType InstrumentType { get; set; }
    }

    public class KFactor
    {
        public double Value { get; set; }
    }

    public enum CurveType
    {
        Standard,
        Calibration
    }

    public enum MeasurementSuperTechnologyType
    {
        Absorbance,
        Fluorescence
    }

    public enum InstrumentType
    {
        Reader,
        Imager
    }

    public enum ReportExportType
    {
        Results,
        Summary
    }

    /// <summary>
    /// Several commands can share one output format: the session facade tests expect the five
    /// PDF-style commands all to give a Pdf export.
    /// </summary>
    public enum ExportCommand
    {
        ExcelExportType,
        AutoLoadingExcelExportType,
        MipPdfExportType,
        AdditionalPdfExportType,
        ForensicsPdfExportType,
        EmailReview,
        AutoLoadingPdfExportType,
        MipXmlExportType,
        MipTxtExportType
    }

    public class ReportExportUiData
    {
    }

    /// <summary>
    /// Success false with a message and null data marks a failed export, such as a template that is
    /// not found.
    /// </summary>
    public class ExportData
    {
        public byte[] SessionExportData { get; set; }
        public string Message { get; set; }
        public bool Success { get; set; }
    }

    /// <summary>
    /// Args of the facades' completion events, carrying the operation's result.
    /// </summary>
    public class GenericEvent<T> : EventArgs
    {
        public GenericEvent(T data)
        {
            Data = data;
        }

        public T Data { get; }
    }

    #endregion
}
