namespace OpenCity.Management.Camera
{
    /// <summary>
    /// Kinds of camera a CameraInterface switches between; Default is the car's third-person view.
    /// </summary>
    public enum CameraType
    {
        None,
        ThirdPerson,
        FirstPerson,
        Default = ThirdPerson
    }
}
