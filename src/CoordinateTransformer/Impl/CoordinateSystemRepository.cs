/*
 * Loads coordinate system definitions written as WKT text, one per line. They come from an
 * embedded resource and then from an optional file, and are kept in a dictionary keyed by
 * lowercased "authority:code". Lookups by name or EPSG number try that dictionary first. On a
 * miss, the stored systems are scanned for one whose Name equals the requested string, and a hit
 * is cached under that name. A name that matches nothing is parsed into authority and code only to
 * build the exception. The dictionary is filled in the constructor, so every lookup sees the full
 * set of configured definitions.
 */
using System.Collections.Concurrent;
using CoordinateTransformer.Options;
using AlvoLor.Domain.Exceptions;
using Microsoft.Extensions.Options;
using ProjNet.CoordinateSystems;

namespace CoordinateTransformer.Impl;

public class CoordinateSystemRepository
{
    /// <summary>
    /// Splits a name such as "EPSG:25833" at the colon into authority "EPSG" and code 25833. A name
    /// without exactly one colon, or with a non-integer code, throws ArgumentException.
    /// </summary>
    private class CoordinateSystemIdentifier
    {
        public CoordinateSystemIdentifier(string name)
        {
            if (name == null)
            {
                throw new ArgumentException("Coordinate system name can't be null.");
            }

            var split = name.Split(':');
            if (split.Length != 2)
            {
                throw new ArgumentException("Coordinate system name isn't on the form [authority]:[authority code]: \"" + name + "\".");
            }

            Authority = split[0];
            try
            {
                AuthorityCode = long.Parse(split[1]);
            }
            catch (FormatException)
            {
                throw new ArgumentException("Authority code isn't an integer: " + split[1] + ".");
            }
        }

        public string Authority { get; }
        public long AuthorityCode { get; }
    }

    private static string DefaultCoordinateSystemDefinitions => "CoordinateTransformer.coordinate-systems.conf";
    private readonly ConcurrentDictionary<string, CoordinateSystem> _coordinateSystems;

    public CoordinateSystemRepository(IOptions<CoordinateSystemOptions> coordinateSystemOptions)
    {
        CoordinateSystemFactory coordinateSystemFactory = new();

        _coordinateSystems = [];
        // The file's lines are appended after the embedded ones, so a file definition with the
        // same authority and code overwrites the embedded entry in AddCoordinateSystem.
        var coordinateSystemDefinitions = ReadDefaultCoordinateDefinitions(DefaultCoordinateSystemDefinitions);

        if (coordinateSystemOptions.Value.CoordinateSystemDefinitionsFilePath != null)
        {
            coordinateSystemDefinitions.AddRange(File.ReadAllLines(coordinateSystemOptions.Value.CoordinateSystemDefinitionsFilePath));
        }

        foreach (var coordinateSystemDefinition in coordinateSystemDefinitions)
        {
            if (!string.IsNullOrWhiteSpace(coordinateSystemDefinition))
            {
                // Trim also strips the carriage return left when CRLF text is split at '\n'. A
                // definition without an authority, or with a negative code, makes
                // AddCoordinateSystem throw, which aborts construction.
                var coordinateSystem = coordinateSystemFactory.CreateFromWkt(coordinateSystemDefinition.Trim());
                AddCoordinateSystem(coordinateSystem);
            }
        }
    }

    public CoordinateSystem GetCoordinateSystem(string coordinateSystemName)
    {
        // Keys are lowercased, so "epsg:4326" and "EPSG:4326" resolve to the same entry.
        if (IsDefined(coordinateSystemName))
        {
            return _coordinateSystems[coordinateSystemName.ToLower()];
        }

        // Falls back to a match on the system's own Name. The match is case-sensitive, but the
        // alias is then stored lowercased, so later lookups in any casing hit the first branch.
        if (FindAndAddIfDefinedByAlias(coordinateSystemName))
        {
            return _coordinateSystems[coordinateSystemName.ToLower()];
        }

        // Reached only on a miss. The identifier throws ArgumentException for a malformed name;
        // otherwise the unknown-system exception carries the parsed parts.
        var id = new CoordinateSystemIdentifier(coordinateSystemName);
        throw new UnknownCoordinateSystemException(id.Authority, id.AuthorityCode);
    }

    public CoordinateSystem GetCoordinateSystem(int srid)
    {
        // For example, srid 4326 becomes "EPSG:4326", so only EPSG-authority entries can be found
        // this way.
        var coordinateSystemName = "EPSG:" + srid;

        return GetCoordinateSystem(coordinateSystemName);
    }

    private bool FindAndAddIfDefinedByAlias(string coordinateSystemName)
    {
        // The repository is a singleton: the concurrent dictionary lets one lookup add an alias
        // while others read or enumerate it.
        foreach (var (_, coordinateSystem) in _coordinateSystems)
        {
            var name = coordinateSystem.Name;
            if (name != coordinateSystemName)
            {
                continue;
            }

            AddAliasCoordinateSystem(name, coordinateSystem);
            return true;
        }

        return false;
    }

    private bool IsDefined(string system)
    {
        return _coordinateSystems.ContainsKey(system.ToLower());
    }

    private void AddCoordinateSystem(CoordinateSystem coordinateSystem)
    {
        if (string.IsNullOrEmpty(coordinateSystem.Authority) || coordinateSystem.AuthorityCode < 0)
        {
            throw new Exception("Missing authority and/or authority code in coordinate system.");
        }

        var name = coordinateSystem.Authority + ":" + coordinateSystem.AuthorityCode;
        _coordinateSystems[name.ToLower()] = coordinateSystem;
    }

    private void AddAliasCoordinateSystem(string alias, CoordinateSystem coordinateSystem)
    {
        if (string.IsNullOrEmpty(alias))
        {
            throw new Exception("Alias can't be null.");
        }
        if (string.IsNullOrEmpty(coordinateSystem.Authority) || coordinateSystem.AuthorityCode < 0)
        {
            throw new Exception("Missing authority and/or authority code in coordinate system.");
        }

        _coordinateSystems[alias.ToLower()] = coordinateSystem;
    }

    private static List<string> ReadDefaultCoordinateDefinitions(string resourceName)
    {
        using var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
        if (stream == null)
        {
            throw new Exception("Could not find resource " + resourceName);
        }

        using var reader = new StreamReader(stream);
        // Returns a mutable list so the constructor can append the file's lines to it.
        return reader.ReadToEnd().Split('\n').ToList();
    }
}
