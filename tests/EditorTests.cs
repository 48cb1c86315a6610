/*
 * Tests of the editor-side code. One builds a BellaVanPlaneMesh of each display type and checks
 * its quad vertices, triangles and gray placeholder texture. One checks that the inspector editors
 * find their serialized properties through their private fields. The last runs the iOS post-build
 * step on a small generated Xcode project and checks that AdSupport.framework is referenced and
 * added to the Unity-iPhone target's frameworks phase, not to UnityFramework's.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace BellaVan.Tests
{
	public class EditorTests : World
	{
		[Theory]
		[InlineData(BellaVanPlaneMesh.AdUnitType.Vertical, 2f, 3f)]
		[InlineData(BellaVanPlaneMesh.AdUnitType.Horizontal, 3f, 1.5f)]
		public void PlaneMeshBuildsAGrayPlaceholder(BellaVanPlaneMesh.AdUnitType type, float width, float height)
		{
			var plane = new GameObject("Billboard").AddComponent<BellaVanPlaneMesh>();
			plane.displayType = type;
			plane.placeHolderMaterial = new Material((Shader)null);
			// One frame runs before the mesh and material are read.
			Host.RunFrame();
			Mesh mesh = plane.GetComponent<MeshFilter>().mesh;
			// Vertices are corners at (w, -h) and (-w, h), set 0.01 forward; for Vertical that is
			// w 2 and h 3. Triangles 0,1,2 and 0,2,3 split the quad along the diagonal from vertex
			// 0 to vertex 2.
			Assert.Equal(new Vector3(width, -height, 0.01f), mesh.vertices[0]);
			Assert.Equal(new Vector3(-width, height, 0.01f), mesh.vertices[2]);
			Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, mesh.triangles);
			Material material = plane.GetComponent<MeshRenderer>().sharedMaterial;
			Assert.Equal("Unlit/Texture", material.shader.name);
			Assert.Equal(Color.gray, ((Texture2D)material.mainTexture).GetPixel(0, 0));
		}

		[Theory]
		[InlineData(typeof(BellaVanPos), "displayTypeProp")]
		[InlineData(typeof(BellaVanTexture), "sampleTextureProp", "previewProp")]
		public void InspectorsFindTheirProperties(System.Type target, params string[] fields)
		{
			// Each editor must have filled every named private instance field once created for a
			// component of the target type.
			Editor editor = Editor.CreateEditor(new GameObject().AddComponent(target));
			foreach (string field in fields) {
				Assert.NotNull(editor.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(editor));
			}
		}

		[Fact]
		public void IosBuildAddsAdSupportToTheUnityIPhoneTarget()
		{
			// A new GUID folder keeps runs apart from each other.
			string build = Path.Combine(Path.GetTempPath(), "ios-build-" + System.Guid.NewGuid().ToString("N"));
			string project = Path.Combine(build, "Unity-iPhone.xcodeproj", "project.pbxproj");
			Directory.CreateDirectory(Path.GetDirectoryName(project));
			// Two frameworks phases: phase 01 belongs to Unity-iPhone and phase 02 to
			// UnityFramework, so a framework added to the wrong target lands in the wrong block.
			File.WriteAllText(project, @"// !$*UTF8*$!
{
	objects = {
/* Begin PBXBuildFile section */
/* End PBXBuildFile section */
/* Begin PBXFileReference section */
/* End PBXFileReference section */
/* Begin PBXFrameworksBuildPhase section */
		AAAAAAAAAAAAAAAAAAAAAA01 /* Frameworks */ = {
			isa = PBXFrameworksBuildPhase;
			files = (
			);
		};
		AAAAAAAAAAAAAAAAAAAAAA02 /* Frameworks */ = {
			isa = PBXFrameworksBuildPhase;
			files = (
			);
		};
/* End PBXFrameworksBuildPhase section */
/* Begin PBXNativeTarget section */
		BBBBBBBBBBBBBBBBBBBBBB01 /* UnityFramework */ = {
			isa = PBXNativeTarget;
			buildPhases = (
				AAAAAAAAAAAAAAAAAAAAAA02 /* Frameworks */,
			);
			name = UnityFramework;
		};
		BBBBBBBBBBBBBBBBBBBBBB02 /* Unity-iPhone */ = {
			isa = PBXNativeTarget;
			buildPhases = (
				AAAAAAAAAAAAAAAAAAAAAA01 /* Frameworks */,
			);
			name = ""Unity-iPhone"";
		};
/* End PBXNativeTarget section */
	};
}
");
			PrefabComponentPostprocessor.OnPostprocessBuild(BuildTarget.iOS, build);
			string text = File.ReadAllText(project);
			Assert.Contains("path = System/Library/Frameworks/AdSupport.framework; sourceTree = SDKROOT;", text);
			// The single PBXBuildFile line starts with its 24-character object id.
			string buildFile = text.Split('\n').Single(l => l.Contains("isa = PBXBuildFile;")).Trim().Substring(0, 24);
			int phase = text.IndexOf("AAAAAAAAAAAAAAAAAAAAAA01 /* Frameworks */ = {");
			// The phase entry must lie after the start of phase 01 and before the start of phase
			// 02, that is, inside Unity-iPhone's phase.
			Assert.InRange(text.IndexOf(buildFile + " /* AdSupport.framework in Frameworks */,"), phase, text.IndexOf("AAAAAAAAAAAAAAAAAAAAAA02 /* Frameworks */ = {"));
			// Splitting on the id gives one more piece than it has occurrences. Exactly two are
			// expected: its own declaration and the phase entry.
			Assert.Equal(2, text.Split(buildFile).Length - 1);
		}
	}
}
