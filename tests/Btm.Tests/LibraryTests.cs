/*
 * Checks the library helpers against values worked out by hand, each test building small inputs,
 * calling the helper and comparing the result. Floats go through the two Near overloads, which
 * allow 1e-4 on each component, while exact results such as index lists, names and bytes are
 * compared with Assert.Equal or Assert.Same.
 */
using UnityEngine;
using Xunit;

// The 001_Assets library: Bezier curves, Math2d, the vector and transform extensions, MeshData, Jpeg.ByteArray.
public class LibraryTests
{
	/// <summary>
	/// Assert.InRange is inclusive, so a value exactly 1e-4 off still passes; results from
	/// trigonometry and curve sums seldom land on the exact float.
	/// </summary>
	static void Near(float expected, float actual) { Assert.InRange(actual, expected - 1e-4f, expected + 1e-4f); }
	static void Near(Vector2 expected, Vector2 actual) { Near(expected.x, actual.x); Near(expected.y, actual.y); }

	[Fact]
	public void BezierCurvesStartAndEndOnTheirEndPoints()
	{
		var curve = new Bezier4(new Vector2(0, 0), new Vector2(1, 2), new Vector2(3, 2), new Vector2(4, 0));
		Near(new Vector2(0, 0), curve.getPos(0f));
		Near(new Vector2(4, 0), curve.getPos(1f));
		// At t = 0.5 the cubic weights are 1/8, 3/8, 3/8, 1/8: x = (0 + 3 + 9 + 4) / 8 = 2 and y =
		// (0 + 6 + 6 + 0) / 8 = 1.5.
		Near(new Vector2(2, 1.5f), curve.getPos(0.5f));
		// The tangent is the raw derivative, not a unit vector: 3 * (P1 - P0) = (3, 6) at the
		// start and 3 * (P3 - P2) = (3, -6) at the end.
		Near(new Vector2(3, 6), curve.getTangent(0f));
		Near(new Vector2(3, -6), curve.getTangent(1f));

		var scalar = new Bezier41(1f, 2f, 4f, 8f);
		Near(1f, scalar.getPos(0f));
		Near(8f, scalar.getPos(1f));
		// Same rule on scalars: 3 * (2 - 1) = 3 at the start and 3 * (8 - 4) = 12 at the end.
		Near(3f, scalar.getTangent(0f));
		Near(12f, scalar.getTangent(1f));
	}

	[Fact]
	public void SegmentsIntersectOnlyWithinBothSegmentsAndNeverWhenParallel()
	{
		var point = Vector2.zero;
		Assert.True(Math2d.SegmentSegmentIntersection(new Vector2(0, 0), new Vector2(2, 2), new Vector2(0, 2), new Vector2(2, 0), ref point));
		Near(new Vector2(1, 1), point);

		point = Vector2.zero;
		// The lines meet at (3, 0), beyond the first segment's end at x = 1, so the segment test
		// fails while the line test still finds the point.
		Assert.False(Math2d.SegmentSegmentIntersection(new Vector2(0, 0), new Vector2(1, 0), new Vector2(3, -1), new Vector2(3, 1), ref point));
		Assert.True(Math2d.LineLineIntersection(new Vector2(0, 0), new Vector2(1, 0), new Vector2(3, -1), new Vector2(3, 1), ref point));
		Near(new Vector2(3, 0), point);

		// Both lines have slope 1, so neither test finds a point.
		Assert.False(Math2d.LineLineIntersection(new Vector2(0, 0), new Vector2(1, 1), new Vector2(0, 1), new Vector2(1, 2), ref point));
		Assert.False(Math2d.SegmentSegmentIntersection(new Vector2(0, 0), new Vector2(1, 1), new Vector2(0, 1), new Vector2(1, 2), ref point));
	}

	[Fact]
	public void AnglesWrapIntoTheirRangesAndTheShortestDeltaCrossesPi()
	{
		// WrapAngle sends 3pi/2 to -pi/2 and -pi to +pi, so +pi is kept at the top of its range
		// and -pi is not.
		Near(-Math2d.PiBy2, Math2d.WrapAngle(3 * Math2d.PiBy2));
		Near(Math2d.Pi, Math2d.WrapAngle(-Math2d.Pi));
		Near(3 * Math2d.PiBy2, Math2d.WrapAngle2Pi(-Math2d.PiBy2));
		// From pi - 0.1 to -pi + 0.1 the short way crosses pi, giving +0.2 rather than -2pi + 0.2.
		Near(0.2f, Math2d.GetShortestAngleDelta(Math2d.Pi - 0.1f, -Math2d.Pi + 0.1f));
		Near(new Vector2(0, 1), Math2d.GetVector(Math2d.PiBy2));
	}

	[Fact]
	public void VectorExtensionsRotateAndLerpPerAxis()
	{
		// perpendicular turns a quarter turn counter-clockwise; rotateAround turns the offset (1,
		// 0) from (1, 1) into (0, 1), landing on (1, 2).
		Near(new Vector2(-2, 1), new Vector2(1, 2).perpendicular());
		Near(new Vector2(1, 2), new Vector2(2, 1).rotateAround(new Vector2(1, 1), Math2d.PiBy2));
		// x uses 0.5 and lands halfway at 2; y's 3 gives 10, the end point, not 30.
		Near(new Vector2(2, 10), Vector2Extensions.lerp(new Vector2(0, 0), new Vector2(4, 10), 0.5f, 3f));
		Assert.True(new Vector3(1, 2, 3).approx(new Vector3(1, 2, 3.0000001f)));
		Assert.False(new Vector3(1, 2, 3).approx(new Vector3(1, 2, 3.1f)));
	}

	[Fact]
	public void MeshDataBuildsTwoTrianglesAQuadAndMatchesTheMeshItFills()
	{
		var data = new MeshData(2);
		// Each quad takes four vertices and the triangles 0,1,2 and 2,3,0; the second quad's
		// indices are the first's plus 4.
		Assert.Equal(new[] { 0, 1, 2, 2, 3, 0, 4, 5, 6, 6, 7, 4 }, data.triangles);
		data.vertices[5] = new Vector3(1, 2, 3);
		var mesh = new Mesh();
		data.apply(mesh);
		Assert.True(data.isContentEqual(mesh));
		data.vertices[5] = new Vector3(1, 2, 4);
		Assert.False(data.isContentEqual(mesh));
	}

	[Fact]
	public void TransformExtensionsWalkTheHierarchy()
	{
		var root = new GameObject("root");
		var b = new GameObject("b");
		var a = new GameObject("a");
		b.transform.parent = root.transform;
		a.transform.parent = root.transform;
		var camera = root.AddComponent<Camera>();

		Assert.Equal("root/a", a.transform.fullName());
		Assert.Same(camera, a.transform.getComponentInAncestorsOrSelf<Camera>());
		Assert.Same(camera, root.getComponentInChildren<Camera>());
		Assert.Null(a.getComponentInChildren<Camera>());
		// b is parented first, yet the sorted list starts with a.
		Assert.Equal(new[] { "a", "b" }, System.Array.ConvertAll(root.transform.getChildrenSortedByName(), t => t.name));
		Assert.True(a.transform.isMyAncestor(root.transform));
		Assert.False(root.transform.isMyAncestor(a.transform));

		a.transform.localScale2d(new Vector2(2, 3));
		// Only x and y come from the argument; z is 1.
		Assert.Equal(new Vector3(2, 3, 1), a.transform.localScale);
		a.transform.angle(Math2d.PiBy2);
		Near(Math2d.PiBy2, a.transform.angle());
	}

	[Fact]
	public void ByteArrayKeepsBytesInWriteOrder()
	{
		var bytes = new Jpeg.ByteArray();
		bytes.writeByte(0xFF);
		bytes.writeByte(0xD8);
		bytes.writeByte(0x01);
		Assert.Equal(new byte[] { 0xFF, 0xD8, 0x01 }, bytes.GetAllBytes());
	}
}
