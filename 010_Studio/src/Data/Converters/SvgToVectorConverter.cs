/*
 * Converts SVG bytes into a Grid of Avalonia Path shapes, sized from the root's width and height.
 * Each path, line, polyline, polygon, circle, ellipse and rect outside a mask becomes a Path.
 * SetCommonProperties then applies any mask intersection, a fill or stroke in a single theme
 * brush, and a render transform. Masks are resolved by id from the root, and their shapes are
 * merged into one geometry. ThemeColor is overwritten from the application resources on each
 * conversion, so every shape of one image shares that brush.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Studio.Extensions;

namespace Studio.Data.Converters;

sealed class SvgToVectorConverter : IValueConverter
{
    /// <summary>
    /// Replaced by the SvgIconsBrushColor resource at the start of each byte conversion. Shapes
    /// read it when they are built.
    /// </summary>
    public IImmutableSolidColorBrush ThemeColor { get; set; } = Brushes.Black;

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is byte[] data)
        {
            using var ms = new MemoryStream(data);
            var svgXElement = XDocument.Load(ms).Root;
            // Set before any shape is built, because SetCommonProperties reads ThemeColor for each
            // shape. A missing resource leaves null.
            ThemeColor = (IImmutableSolidColorBrush)Application.Current?.FindResource("SvgIconsBrushColor");

            Grid container = new Grid();

            if (svgXElement != null)
            {
                // The shapes are created lazily, only when the loop below enumerates them, which
                // happens after ThemeColor is set.
                var shapes = GetAllShapes(svgXElement);

                // Missing size attributes give 0. Values must be plain numbers, because a unit
                // suffix such as px makes ChangeType throw.
                container.Height = GetAttributeValue<double>(svgXElement, "height");
                container.Width = GetAttributeValue<double>(svgXElement, "width");

                foreach (var shape in shapes)
                {
                    container.Children.Add(shape);
                }
            }

            return container;
        }

        // Non-byte inputs leave the target unset.
        return AvaloniaProperty.UnsetValue;
    }

    object? IValueConverter.ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    private Avalonia.Media.Geometry ParseGeometry(string pathData)
    {
        if (pathData != null)
        {
            return Avalonia.Media.Geometry.Parse(pathData).Clone();
        }
        // Null path data, as from a path with no d attribute, surfaces as this exception.
        throw new NullReferenceException();
    }

    /// <summary>
    /// Returns default(T) when the attribute is absent or empty: 0 for doubles and null for
    /// strings. Otherwise it converts with the invariant culture, so "2.5" reads the same in every
    /// locale.
    /// </summary>
    private T GetAttributeValue<T>(XElement element, string attribute)
    {
        string attributeValueString = string.Empty;

        if (element != null && !string.IsNullOrEmpty(attribute))
        {
            attributeValueString = element.Attribute(attribute)?.Value;
        }

        return string.IsNullOrEmpty(attributeValueString) ? default : (T)System.Convert.ChangeType(attributeValueString, typeof(T), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads the numbers between the first '(' and the next ')'. "translate(10,20)" gives [10, 20],
    /// and "rotate(45 12 12)" splits on spaces into [45, 12, 12]. Mixed or repeated separators make
    /// double.Parse throw.
    /// </summary>
    private double[] GetTransformParameters(string transform)
    {
        double[] transformParameters = new double[0];
        if (!string.IsNullOrEmpty(transform))
        {
            var parametersPartialString = transform.Substring(transform.IndexOf("(", StringComparison.Ordinal) + 1);
            var isCommaSeparated = parametersPartialString.Contains(",");
            string arrayString = isCommaSeparated ? parametersPartialString.Substring(0, parametersPartialString.IndexOf(")", StringComparison.Ordinal)) : parametersPartialString.Substring(0, parametersPartialString.IndexOf(")", StringComparison.Ordinal));
            transformParameters = Array.ConvertAll(isCommaSeparated ? arrayString.Split(',') : arrayString.Split(' '), parameter => double.Parse(parameter, CultureInfo.InvariantCulture));
        }

        return transformParameters;
    }

    private Transform? GetTransform(string? transformValue)
    {
        if (string.IsNullOrEmpty(transformValue))
        {
            return null;
        }

        // The name before the first '(' picks the transform, so in a list such as "translate(1,2)
        // rotate(3)" only the first entry is used. A value with no '(' makes Substring throw.
        var transformType = transformValue.Substring(0, transformValue.IndexOf("(", StringComparison.Ordinal));

        double[] transformParameters = GetTransformParameters(transformValue);

        if (!transformParameters.Any())
        {
            return null;
        }

        // Three forms are mapped: rotate with angle and centre, translate with exactly two values,
        // and a six-value matrix. A one-value rotate or translate, scale and anything else give
        // null.
        return transformType switch
        {
            "rotate" when transformParameters is { Length: >= 3 } => new RotateTransform()
            {
                Angle = transformParameters[0],
                CenterX = transformParameters[1],
                CenterY = transformParameters[2],
            },
            "translate" when transformParameters is { Length: 2 } => new TranslateTransform()
            {
                X = transformParameters[0],
                Y = transformParameters[1]
            },
            "matrix" when transformParameters is { Length: >= 6 } => new MatrixTransform(
                new Matrix(transformParameters[0], transformParameters[1], transformParameters[2],
                    transformParameters[3], transformParameters[4], transformParameters[5])),
            _ => null,
        };
    }

    /// <summary>
    /// Reads only the immediate parent's transform, not those of further ancestors, and passes it
    /// through ObjectExtensions.Copy.
    /// </summary>
    private Transform? GetParentTransform(XElement? element)
    {
        Transform? transform = null;
        var transformAttributes = element?.Parent?.Attributes("transform").Select(svgPath => svgPath).ToList();

        if (transformAttributes.Any())
        {
            transform = GetTransform(transformAttributes[0].Value);
        }

        return transform is null ? null : ObjectExtensions.Copy(transform);
    }


    /// <summary>
    /// Results are grouped by element type rather than in document order: all paths, then lines,
    /// polylines, polygons, circles, ellipses and rectangles. This order sets their stacking in the
    /// Grid.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Avalonia.Controls.Shapes.Path> GetAllShapes(XElement svgElement)
    {
        var paths = GetDescendants(svgElement, "path");
        var lines = GetDescendants(svgElement, "line");
        var polylines = GetDescendants(svgElement, "polyline");
        var polygones = GetDescendants(svgElement, "polygon");
        var circles = GetDescendants(svgElement, "circle");
        var ellipses = GetDescendants(svgElement, "ellipse");
        var rectangles = GetDescendants(svgElement, "rect");

        var pathShapes = paths.Select(x => ExtractPathShape(x, svgElement));
        var lineShapes = lines.Select(x => ExtractLineShape(x, svgElement));
        var polyLineShapes = polylines.Select(x => ExtractPolylineShape(x, false, svgElement));
        var polygonShapes = polygones.Select(x => ExtractPolylineShape(x, true, svgElement));
        var circleShapes = circles.Select(x => ExtractCircleShape(x, svgElement));
        var ellipseShapes = ellipses.Select(x => ExtractEllipseShape(x, svgElement));
        var rectangleShapes = rectangles.Select(x => ExtractRectangleShape(x, svgElement));

        return pathShapes.Concat(lineShapes).Concat(polyLineShapes).Concat(polygonShapes).Concat(circleShapes).Concat(ellipseShapes).Concat(rectangleShapes);
    }

    private Avalonia.Controls.Shapes.Path ExtractPathShape(XElement pathElement, XElement rootElement)
    {
        var pathData = GetAttributeValue<string>(pathElement, "d");
        var pathGeometry = ParseGeometry(pathData);
        var shape = new Avalonia.Controls.Shapes.Path()
        {
            Data = pathGeometry,
        };
        SetCommonProperties(ref shape, pathElement, rootElement);
        return shape;
    }


    private Avalonia.Controls.Shapes.Path ExtractLineShape(XElement lineElement, XElement rootElement)
    {
        var shape = new Avalonia.Controls.Shapes.Path();
        var shapeGeometry = new LineGeometry();

        var x1 = GetAttributeValue<double>(lineElement, "x1");
        var x2 = GetAttributeValue<double>(lineElement, "x2");
        var y1 = GetAttributeValue<double>(lineElement, "y1");
        var y2 = GetAttributeValue<double>(lineElement, "y2");

        shapeGeometry.StartPoint = new Point(x1, y1);
        shapeGeometry.EndPoint = new Point(x2, y2);
        shape.Data = shapeGeometry;

        SetCommonProperties(ref shape, lineElement, rootElement);

        return shape;
    }

    private Avalonia.Controls.Shapes.Path ExtractPolylineShape(XElement polylineElement, bool isClosed, XElement rootElement)
    {
        var points = GetAttributeValue<string>(polylineElement, "points");

        // A polyline without points becomes an empty Path with no fill, stroke or transform.
        if (points is null)
        {
            return new Avalonia.Controls.Shapes.Path();
        }

        // Reads numbers separated by commas or whitespace as x,y pairs. "0,0 10,0 10,10" becomes "M0 0L10 0 10
        // 10 ", and a polygon also appends "0 0" to close back to the start.
        string[] coordinates = points.Split(new[] { ' ', ',', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        // An odd trailing number is dropped. Fewer than two numbers leave allPoints empty, and
        // indexing it on the next line throws.
        string[][] allPoints = Enumerable.Range(0, coordinates.Length / 2).Select(i => new[] { coordinates[2 * i], coordinates[2 * i + 1] }).ToArray();

        string pathData = $"M{allPoints[0][0]} {allPoints[0][1]}L";

        for (var i = 1; i < allPoints.Length; i++)
        {
            pathData += allPoints[i][0] + " " + allPoints[i][1] + " ";
        }

        if (isClosed)
        {
            pathData += allPoints[0][0] + " " + allPoints[0][1];
        }

        var pathGeometry = ParseGeometry(pathData);
        var pathShape = new Avalonia.Controls.Shapes.Path()
        {
            Data = pathGeometry
        };

        SetCommonProperties(ref pathShape, polylineElement, rootElement);

        return pathShape;
    }

    private Avalonia.Controls.Shapes.Path ExtractCircleShape(XElement circleElement, XElement rootElement)
    {
        var shape = new Avalonia.Controls.Shapes.Path();
        var shapeGeometry = new EllipseGeometry();

        var cx = GetAttributeValue<double>(circleElement, "cx");
        var cy = GetAttributeValue<double>(circleElement, "cy");
        var r = GetAttributeValue<double>(circleElement, "r");

        shapeGeometry.Center = new Point(cx, cy);
        shapeGeometry.RadiusX = r;
        shapeGeometry.RadiusY = r;
        shape.Data = shapeGeometry;

        SetCommonProperties(ref shape, circleElement, rootElement);

        return shape;
    }


    private Avalonia.Controls.Shapes.Path ExtractEllipseShape(XElement ellipseElement, XElement rootElement)
    {
        var shape = new Avalonia.Controls.Shapes.Path();
        var shapeGeometry = new EllipseGeometry();

        var cx = GetAttributeValue<double>(ellipseElement, "cx");
        var cy = GetAttributeValue<double>(ellipseElement, "cy");
        var rx = GetAttributeValue<double>(ellipseElement, "rx");
        var ry = GetAttributeValue<double>(ellipseElement, "ry");

        shapeGeometry.Center = new Point(cx, cy);
        shapeGeometry.RadiusX = rx;
        shapeGeometry.RadiusY = ry;
        shape.Data = shapeGeometry;

        SetCommonProperties(ref shape, ellipseElement, rootElement);

        return shape;
    }

    private Avalonia.Controls.Shapes.Path ExtractRectangleShape(XElement rectangleElement, XElement rootElement)
    {
        var shape = new Avalonia.Controls.Shapes.Path();
        var shapeGeometry = new RectangleGeometry();

        var x = GetAttributeValue<double>(rectangleElement, "x");
        var y = GetAttributeValue<double>(rectangleElement, "y");
        var width = GetAttributeValue<double>(rectangleElement, "width");
        var height = GetAttributeValue<double>(rectangleElement, "height");

        shapeGeometry.Rect = new Rect(x, y, width, height);
        shape.Data = shapeGeometry;

        SetCommonProperties(ref shape, rectangleElement, rootElement);

        return shape;
    }

    private void SetCommonProperties(ref Avalonia.Controls.Shapes.Path shape, XElement shapeElement, XElement rootElement)
    {
        var mask = GetAttributeValue<string>(shapeElement, "mask");
        if (!string.IsNullOrEmpty(mask))
        {
            // The id is taken between '#' and the last ')', so "url(#m1)" gives "m1".
            var startIdIndex = mask.IndexOf('#') + 1;
            var idLength = mask.LastIndexOf(')') - startIdIndex;
            var id = mask.Substring(startIdIndex, idLength);

            var maskGeometry = GetMaskGeometryById(id, rootElement);
            var shapeGeometry = shape.Data;
            shape.Data = new CombinedGeometry(GeometryCombineMode.Intersect, shapeGeometry, maskGeometry);
        }

        var strokeWidth = GetAttributeValue<string>(shapeElement, "stroke-width");

        // Only the presence of stroke-width decides the style. Without it the shape is filled;
        // with it the shape is only stroked. SVG fill and stroke colours are ignored.
        if (strokeWidth == null)
        {
            shape.Fill = ThemeColor;
        }
        else
        {
            shape.Stroke = ThemeColor;
            shape.StrokeThickness = double.Parse(strokeWidth, CultureInfo.InvariantCulture);
        }


        var parentTransform = GetParentTransform(shapeElement);

        var transformAttribute = GetAttributeValue<string>(shapeElement, "transform");
        var transform = GetTransform(transformAttribute);

        // A parent transform takes precedence over the shape's own, and the two are not combined.
        // The shape's own transform is still parsed and can still throw.
        shape.RenderTransform = parentTransform ?? transform;
    }

    /// <summary>
    /// Names are matched in the SVG namespace, so a file without the standard xmlns declaration
    /// yields no shapes.
    /// </summary>
    private static System.Xml.Linq.XName GetDescendantQuery(string descendantName)
    {
        var xmlns = "http://www.w3.org/2000/svg";
        return XNamespace.Get(xmlns) + descendantName;
    }

    private System.Collections.Generic.IEnumerable<XElement> GetDescendants(XElement parentElement, string descendantName)
    {
        // Skips elements nested in a mask below parentElement, so mask content is not drawn
        // directly. When called on a mask element, that mask is the boundary and its own children
        // are included.
        return parentElement.Descendants(GetDescendantQuery(descendantName))
            .Where(x => x.Ancestors().TakeWhile(a => a != parentElement).All(a => a.Name != GetDescendantQuery("mask")));
    }

    private Avalonia.Media.Geometry? GetMaskGeometryById(string id, XElement rootElement)
    {

        // Searches the whole document from the root, so a mask is found wherever it is declared.
        // The first mask with a matching id is used.
        var maskElement = rootElement.Descendants(GetDescendantQuery("mask")).FirstOrDefault(x => id.Equals(GetAttributeValue<string>(x, "id")));

        if (maskElement == null)
        {
            return null;
        }

        var shapes = GetAllShapes(maskElement);
        // Only each mask shape's geometry is kept; its brush and transform are discarded.
        var geometries = shapes.Select(x => x.Data).ToArray();

        if (!geometries.Any())
        {
            return null;
        }

        if (geometries.Length == 1)
        {
            return geometries[0];
        }

        // Merges mask geometries from the left: shapes a, b and c become Combined(Combined(a, b),
        // c), each using the constructor's default combine mode.
        var combinedGeometry = new CombinedGeometry(geometries[0], geometries[1]);

        for (var i = 2; i < geometries.Length; i++)
        {
            combinedGeometry = new CombinedGeometry(combinedGeometry, geometries[i]);
        }

        return combinedGeometry;
    }
}
