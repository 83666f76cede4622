namespace GallaRio.Core.Devices;

/// <summary>
/// Where and how a device's output lands.
/// </summary>
/// <param name="Folder">
/// Path of the device's output folder.
/// </param>
/// <param name="Format">Encoding for the output file.</param>
/// <param name="FileNameTemplate">
/// Pattern for the output file's leaf name. The default is "{source}_{device}{spots}".
/// </param>
public sealed record DeviceOutput(string Folder, OutputFormat Format, string FileNameTemplate);
