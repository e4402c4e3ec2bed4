/*
 * Implements ISquarify by passing the geometries and settings unchanged to
 * GeoJsonConverter.ConvertToSquares and returning its single Geometry.
 */
using Grid;
using AlvoLor.Application.Interfaces;
using NetTopologySuite.Geometries;
using System.Collections.Generic;

namespace SquareMaker
{
    public class Squarify : ISquarify
    {
        /// <summary>
        /// Callers that omit arguments get four threads, size 1000 and no buffer.
        /// </summary>
        public Geometry ToSquare(IList<Geometry> geometries, int threads = 4, double squareSize = 1000, double bufferSize = 0)
        {
            return GeoJsonConverter.ConvertToSquares(geometries, threads, squareSize, bufferSize);
        }
    }
}
