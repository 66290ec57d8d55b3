using UnityEngine;


/**
	Adds extensions to the Renderer class, to do various visibility checks
**/
public static class RendererExtensions
{
	//If it even just partially visible
    public static bool IsVisibleFrom(this Renderer renderer, Camera camera)
    {
        Plane[] planes = GeometryUtility.CalculateFrustumPlanes(camera);
        return GeometryUtility.TestPlanesAABB(planes, renderer.bounds);
    }

	//If it's partially visible, but only in the Y bounds of the camera
    public static bool IsVisibleInYFrom(this Renderer renderer, Camera camera)
    {
		Plane[] planes = GeometryUtility.CalculateFrustumPlanes(camera);

		Plane[] shortPlanes = new Plane[4];

		for(int i = 0; i < 4; i++)
		{
			// Frustum planes come as left, right, bottom, top, near, far. Skipping two drops left
			// and right, so horizontal position is ignored.
			shortPlanes[i] = planes[i+2];
		}
        
        return GeometryUtility.TestPlanesAABB(shortPlanes, renderer.bounds);
    }
}
