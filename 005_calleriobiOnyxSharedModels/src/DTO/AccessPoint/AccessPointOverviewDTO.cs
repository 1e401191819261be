using System;
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Shared.Models.IoT.Messages.Status;

namespace callerio.biOnyx.Shared.Models.DTO.AccessPoint;

/// <summary>
/// DTO about an AP
/// </summary>
[Serializable]
[TypewriterEnabled]
[ExcludeFromCodeCoverage]
public class AccessPointOverviewDTO : IComparable<AccessPointOverviewDTO>
{
    /// <summary>Paremeterless contructor (<see cref="Newtonsoft.Json.JsonConvert"/>)</summary>
    public AccessPointOverviewDTO()
    {
        // Allow creation of empty data by newtonsoft
    }

    /// <summary>
    /// Constructor of <see cref="AccessPointOverviewDTO"/>
    /// </summary>
    /// <param name="id">Access point id</param>
    /// <param name="name">Access point name</param>
    /// <param name="locationId">Access point location id</param>
    /// <param name="areaId">Access point area id</param>
    /// <param name="status">ConnectivityStatus</param>
    /// <param name="type">Access point type</param>
    public AccessPointOverviewDTO(int id, string name, int locationId, int areaId, AccessPointStatus status, AccessPointTypeEnum type)
    {
        Id = id;
        // Name is the only argument checked here, because CompareTo calls Name.CompareTo and so
        // needs a non-null Name. The parameterless constructor leaves Name null until the JSON
        // deserializer fills it in.
        Name = name ?? throw new ArgumentNullException(nameof(name));
        // The ids, status and type are stored as given, with no range checks, so zero or negative
        // ids are accepted.
        LocationId = locationId;
        AreaId = areaId;
        Status = status;
        AccessPointType = type;
    }

    /// <summary>Access point Id</summary>
    public int Id { get; set; }

    /// <summary>Location Id</summary>
    public int LocationId { get; set; }

    /// <summary>The area Id</summary>
    public int AreaId { get; set; }

    /// <summary>AP name</summary>
    public string Name { get; set; }

    /// <summary>Access point connectivity status</summary>
    public AccessPointStatus Status { get; set; }

    /// <summary>Access point type</summary>
    public AccessPointTypeEnum AccessPointType { get; set; }

    /// <inheritdoc />
    public int CompareTo(AccessPointOverviewDTO other)
    {
        // Order depends on Name alone, while Equals compares every field. Two records with the
        // same name but different ids therefore compare as 0 here yet are not equal, and a sort
        // does not decide their relative order. string.CompareTo uses the current culture, so the
        // order of names can differ between cultures. Any change to this ordering also changes the
        // <, <=, > and >= operators, which call this method.
        return Name.CompareTo(other.Name);
    }

    /// <inheritdoc />
    public override bool Equals(object obj) => obj is AccessPointOverviewDTO other && Id == other.Id && LocationId == other.LocationId &&
                                               AreaId == other.AreaId && Name == other.Name && Status == other.Status && AccessPointType == other.AccessPointType;

    /// <inheritdoc />
    public override int GetHashCode() => HashCode.Combine(Id, LocationId, AreaId, Name, Status, AccessPointType);

    /// <inheritdoc />
    public override string ToString() => $"{{{nameof(Id)}={Id}, {nameof(LocationId)}={LocationId}, {nameof(AreaId)}={AreaId}, {nameof(Name)}={Name}, {nameof(Status)}={Status}}}";

    /// <summary>
    /// Equality operator
    /// </summary>
    /// <param name="left"><see cref="AccessPointOverviewDTO"/> object to compare</param>
    /// <param name="right"><see cref="AccessPointOverviewDTO"/> object to compare</param>
    public static bool operator ==(AccessPointOverviewDTO left, AccessPointOverviewDTO right) => left is null ? right is null : left.Equals(right);

    /// <summary>
    /// Inequality operator
    /// </summary>
    /// <param name="left"><see cref="AccessPointOverviewDTO"/> object to compare</param>
    /// <param name="right"><see cref="AccessPointOverviewDTO"/> object to compare</param>
    public static bool operator !=(AccessPointOverviewDTO left, AccessPointOverviewDTO right) => !(left == right);

    /// <summary>
    /// Less than operator
    /// </summary>
    /// <param name="left"><see cref="AccessPointOverviewDTO"/> object to compare</param>
    /// <param name="right"><see cref="AccessPointOverviewDTO"/> object to compare</param>
    public static bool operator <(AccessPointOverviewDTO left, AccessPointOverviewDTO right) => left is null ? right is not null : left.CompareTo(right) < 0;

    /// <summary>
    /// Less than or equals operator
    /// </summary>
    /// <param name="left"><see cref="AccessPointOverviewDTO"/> object to compare</param>
    /// <param name="right"><see cref="AccessPointOverviewDTO"/> object to compare</param>
    public static bool operator <=(AccessPointOverviewDTO left, AccessPointOverviewDTO right) => left is null || left.CompareTo(right) <= 0;

    /// <summary>
    /// Greater than operator
    /// </summary>
    /// <param name="left"><see cref="AccessPointOverviewDTO"/> object to compare</param>
    /// <param name="right"><see cref="AccessPointOverviewDTO"/> object to compare</param>
    public static bool operator >(AccessPointOverviewDTO left, AccessPointOverviewDTO right) => left is not null && left.CompareTo(right) > 0;

    /// <summary>
    /// Greater than or equals operator
    /// </summary>
    /// <param name="left"><see cref="AccessPointOverviewDTO"/> object to compare</param>
    /// <param name="right"><see cref="AccessPointOverviewDTO"/> object to compare</param>
    public static bool operator >=(AccessPointOverviewDTO left, AccessPointOverviewDTO right) => left is null ? right is null : left.CompareTo(right) >= 0;
}
