using UnityEngine;
using UnityEditor;
using UnityEditor.Callbacks;

#if UNITY_IOS
using UnityEditor.iOS.Xcode;
using System.IO;
#endif

#if UNITY_ANDROID
#endif

public class PrefabComponentPostprocessor
{
    #if UNITY_IOS
    [PostProcessBuildAttribute(100)]
    public static void OnPostprocessBuild(BuildTarget target, string path)
    {

        if (target == BuildTarget.iOS)
        {
            string projPath = path + "/Unity-iPhone.xcodeproj/project.pbxproj";

            PBXProject proj = new PBXProject();
            proj.ReadFromString(File.ReadAllText(projPath));

            string targetGuid = proj.TargetGuidByName("Unity-iPhone");
            proj.AddFrameworkToProject(targetGuid, "AdSupport.framework", false);

            File.WriteAllText(projPath, proj.WriteToString());
        }
    }
    #elif UNITY_ANDROID
    [PostProcessBuildAttribute(100)]
    public static void OnPostprocessBuild(BuildTarget target, string path)
    {
		if (target != BuildTarget.Android)
			return;
    }
	#endif
}
