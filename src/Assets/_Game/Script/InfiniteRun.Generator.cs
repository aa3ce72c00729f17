using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Generator.Modules;

public partial class InfiniteRun
{
    // Points a section generator's path at TrackSpline's control points startCP..endCP and rebuilds it, the road
    // texture carrying on from where the previous section ended (lastSectionEndV).
    void updateSectionGenerator(CurvyGenerator gen, int startCP, int endCP)
    {
        InputSplinePath path = gen.FindModules<InputSplinePath>(true)[0];
        path.StartCP = TrackSpline.ControlPoints[startCP];
        path.EndCP = TrackSpline.ControlPoints[endCP];

        BuildVolumeMesh vol = gen.FindModules<BuildVolumeMesh>(true)[0];
        vol.MaterialSetttings[0].UVOffset.y = lastSectionEndV % 1;

        timeCG.Start();
        gen.Refresh();
        timeCG.Stop();

        CGVMesh vmesh = vol.OutVMesh.GetData<CGVMesh>();
        if (vmesh != null && vmesh.Count > 0)
        {
            lastSectionEndV = vmesh.UV[vmesh.Count - 1].y;
        }
    }
}
