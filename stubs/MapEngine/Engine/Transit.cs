// Stand-in for the vendor map engine: transit and traffic data shapes (the stand-in map has no transit or traffic data).
using System;
using System.Collections.Generic;
using Windows.UI;

namespace Nokia.CALTATO
{
    public interface IIcon
    {
        bool IsValid { get; }
        int Width { get; }
        int Height { get; }
        int BufferSize { get; }
        Windows.Foundation.Size PreferredSvgBufferSize { get; set; }
        byte[] BitmapSource();
    }

    /// <summary>An icon held as a bitmap (see ImageUtils).</summary>
    internal class BitmapIcon : IIcon
    {
        private readonly byte[] bitmap;

        internal BitmapIcon(byte[] bitmap) { this.bitmap = bitmap; }

        public bool IsValid { get { return bitmap != null; } }
        public int Width { get { return IsValid ? (int)ImageUtils.GetBitmapSize(bitmap).Width : -1; } }
        public int Height { get { return IsValid ? (int)ImageUtils.GetBitmapSize(bitmap).Height : -1; } }
        public int BufferSize { get { return IsValid ? bitmap.Length : 0; } }
        public Windows.Foundation.Size PreferredSvgBufferSize { get; set; }
        public byte[] BitmapSource() { return bitmap; }
    }

    public interface ITransitSystemInfo
    {
        string SystemOfficialName { get; }
        string SystemShortName { get; }
        string SystemInformalName { get; }
        string SystemWebsiteUrl { get; }
        IIcon SystemLogo { get; }
        IIcon SystemAccessLogo { get; }
        string CompanyOfficialName { get; }
        string CompanyShortName { get; }
        string CompanyInformalName { get; }
        string CompanyPhone { get; }
        string CompanyWebsiteUrl { get; }
        string CompanyRoutePlannerUrl { get; }
        string CompanyScheduleUrl { get; }
        IIcon CompanyLogo { get; }
        IOperatingHours BicycleHours { get; }
    }

    public interface ITransitLineInfo
    {
        string OfficialName { get; }
        string ShortName { get; }
        string InformalName { get; }
        Color Color { get; }
        TransitType TransitType { get; }
        TransitLineAttribute Attributes { get; }
        ITransitSystemInfo SystemInfo { get; }
    }

    public interface ITimeInterval
    {
        DateTimeOffset StartTime { get; }
        DateTimeOffset EndTime { get; }
    }

    public interface IOperatingHours
    {
        IList<ITimeInterval> Monday { get; }
        IList<ITimeInterval> Tuesday { get; }
        IList<ITimeInterval> Wednesday { get; }
        IList<ITimeInterval> Thursday { get; }
        IList<ITimeInterval> Friday { get; }
        IList<ITimeInterval> Saturday { get; }
        IList<ITimeInterval> Sunday { get; }
        IList<ITimeInterval> Holiday { get; }
    }

    public interface ITransitStopInfo
    {
        string OfficialName { get; }
        string InformalName { get; }
        string PlacesId { get; }
        IGeoCoordinates Position { get; }
        TransitType LineTypes { get; }
        TransitStopAttribute StopAttributes { get; }
        TransitStopParkingSize ParkingSize { get; }
        IList<ITransitLineInfo> Lines { get; }
        IList<ITransitLineInfo> DepartingLines { get; }
        IList<ITransitLineInfo> TerminatingLines { get; }
        IList<ITransitSystemInfo> Systems { get; }
        IList<ITransitSystemInfo> DepartingSystems { get; }
        IList<ITransitSystemInfo> TerminatingSystems { get; }
        IList<ITransitLineInfo> Transfers { get; }
        IOperatingHours OperatingHours { get; }
        IOperatingHours ParkingHours { get; }
    }

    public interface ITransitAccessInfo
    {
        ITransitStopInfo StopInfo { get; }
    }

    public class TransitRouteStop
    {
        public string Name { get; set; }
        public TransitRouteStopAttribute Attributes { get; set; }
        public IGeoCoordinates EgressCoordinates { get; set; }
        public IGeoCoordinates PlatformCoordinates { get; set; }
        public int PlatformLevel { get; set; }
        public ITransitStopInfo TransitStopInfo { get; set; }
    }

    public interface ITransitRouteElement
    {
        TransitRouteStop DepartureStation { get; }
        TransitRouteStop ArrivalStation { get; }
        DateTimeOffset DepartureTime { get; }
        DateTimeOffset ArrivalTime { get; }
        string Destination { get; }
        string LineName { get; }
        IList<IGeoCoordinates> LineGeometry { get; }
        TransitRouteElementAttribute ElementAttributes { get; }
        TransitRouteElementLineStyle LineStyle { get; }
        Color PrimaryLineColor { get; }
        Color SecondaryLineColor { get; }
        IIcon SystemLogo { get; }
        IIcon SystemAccessLogo { get; }
        string SystemOfficialName { get; }
        string SystemShortName { get; }
        ITransitLineInfo TransitLineInfo { get; }
        TransitType TransitType { get; }
        string TransitTypeName { get; }
        uint TravelTime { get; }
        uint VehicleTime { get; }
    }

    public interface ITrafficEvent
    {
        bool IsActive { get; }
        bool IsVisible { get; }
        bool IsReroutable { get; }
        string EventText { get; }
        string AffectedStreets { get; }
        string FirstAffectedStreet { get; }
        uint AffectedLength { get; }
        IGeoRect AffectedArea { get; }
        IList<IRoadElement> AffectedRoadElements { get; }
        double SpeedLimit { get; }
        double EstimatedSpeedLimit { get; }
        /// <summary>Unix time in seconds.</summary>
        uint ActivationDate { get; }
        /// <summary>Unix time in seconds.</summary>
        uint UpdateDate { get; }
        IIcon IconOnRoute { get; }
        IIcon IconOffRoute { get; }
        bool IsOnRoute(IRoute route);
    }
}
