/*
 * Carries the optional path of a file with extra WKT definitions, one per line.
 */
namespace CoordinateTransformer.Options;

public class CoordinateSystemOptions
{
    public string? CoordinateSystemDefinitionsFilePath { get; set; }
}
