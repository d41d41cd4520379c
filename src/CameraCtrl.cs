/*
 * Drives an orthographic camera: pans it in world units and animates a zoom factor toward a
 * target, mapping the zoom to orthographicSize. The constructor chooses the largest size once,
 * from the screen aspect. zoomIn, zoomOut and zoomTo only set a target and a mode. update must be
 * called every frame to move mZoom toward the target and refresh the camera size.
 */
using UnityEngine;


public class CameraCtrl
{
    public delegate void CameraOnArrivedDelegate();

    private Camera mCamera;

    public class Cache
    {
        public Cache()
        {
        }

        public Vector2 Position { get; set; }
        public float Zoom { get; set; }
    }

    private const float MINASPECT = 1.333f; // iPad
    private const float MAXASPECT = 2.17f; // app store screenshot

    public const float MINZOOM = 0.3f;
    public const float MAXZOOM = 2f;

    public const float ZOOMSTEP = 0.1f;

    private const float MINSIZE = 3f; // camera.orthographicSize minimum
    /// <summary>
    /// Not const, because calcMaxSize replaces it from the camera aspect before first use.
    /// </summary>
    private float MAXSIZE = 5.4f; // camera.orthographicSize maximum


    public CameraCtrl(Camera camera)
    {
        mCamera = camera;

        calcMaxSize(camera);

        updateOrthographicSize();
    }


    public float getAspectDelta(Camera camera)
    {

        // Returns 1 at the narrowest supported aspect and 0 at the widest, linear in between.
        // Example: aspect 1.7515 gives 1 - 0.4185 / 0.837 = 0.5.
        float clampedAspect = Mathf.Clamp(camera.aspect, MINASPECT, MAXASPECT);
        return 1f - (clampedAspect - MINASPECT) / (MAXASPECT - MINASPECT);
    }


    private void calcMaxSize(Camera camera)
    {
        float delta = getAspectDelta(camera);

        // Narrower screens get a larger maximum size; delta 0.5 gives 5.765.
        MAXSIZE = Mathf.Lerp(4.73f, 6.8f, delta);
    }


    public Cache cache()
    {
        return new Cache
        {
            Position = new Vector2(mCamera.transform.position.x, mCamera.transform.position.y),
            Zoom = mZoom
        };
    }


    public void update(float dt)
    {
        if (mZoomTargetMode != ZoomTargetMode.None)
        {

            // Zoom moves at four units per second. On the frame it passes the target, it snaps to
            // the target and the mode returns to None.
            float val = dt * 4.0f;
            bool arrived = false;

            if (mZoomTargetMode == ZoomTargetMode.ZoomIn)
            {
                mZoom += val;

                arrived = mZoom >= mZoomTarget;
            }
            else if (mZoomTargetMode == ZoomTargetMode.ZoomOut)
            {
                mZoom -= val;

                arrived = mZoom <= mZoomTarget;
            }

            if (arrived)
            {
                mZoom = mZoomTarget;
                mZoomTargetMode = ZoomTargetMode.None;
            }

            updateOrthographicSize();
        }
    }


    public void translate(float dx, float dy)
    {
        // Only x and y change; z is kept as it was.
        mCamera.transform.position = new Vector3(mCamera.transform.position.x + dx, mCamera.transform.position.y + dy, mCamera.transform.position.z);
    }


    public void zoomIn(float step= ZOOMSTEP)
    {
        // Repeated calls in the same direction add to the pending target, while a reversal
        // restarts from the current zoom. The target is then clamped, and update never moves mZoom
        // past it.
        if (mZoomTargetMode == ZoomTargetMode.ZoomIn)
        {
            mZoomTarget += step;
        }
        else
        {
            mZoomTarget = mZoom + step;
            mZoomTargetMode = ZoomTargetMode.ZoomIn;
        }

        if (mZoomTarget > CameraCtrl.MAXZOOM)
        {
            mZoomTarget = CameraCtrl.MAXZOOM;
        }
    }

    public void zoomOut(float step= ZOOMSTEP)
    {
        if (mZoomTargetMode == ZoomTargetMode.ZoomOut)
        {
            mZoomTarget -= step;
        }
        else
        {
            mZoomTarget = mZoom - step;
            mZoomTargetMode = ZoomTargetMode.ZoomOut;
        }

        if (mZoomTarget < CameraCtrl.MINZOOM)
        {
            mZoomTarget = CameraCtrl.MINZOOM;
        }

    }

    public void zoom(float step)
    {
        if (step > 0)
        {
            zoomIn(step);
        }
        else
        {
            zoomOut(-step);
        }
    }


    public void zoomTo(float zoom)
    {
        zoom = Mathf.Clamp(zoom, MINZOOM, MAXZOOM);

        // A target within one step of the current zoom is ignored, and any animation already
        // running continues unchanged.
        if(Mathf.Abs(zoom - mZoom) < ZOOMSTEP)
        {
            return;
        }

        mZoomTargetMode = zoom > mZoom ? ZoomTargetMode.ZoomIn : ZoomTargetMode.ZoomOut;
        mZoomTarget = zoom;
    }


    public enum ZoomTargetMode
    {
        ZoomIn,
        ZoomOut,
        None
    }


    public Camera Camera
    {
        get
        {
            return mCamera;
        }
    }

    public Vector2 Position
    {
        get
        {
            return new Vector2(mCamera.transform.position.x, mCamera.transform.position.y);
        }
    }

    public ZoomTargetMode ZoomBusy
    {
        get
        {
            return mZoomTargetMode;
        }
    }

    public float Zoom
    {
        get
        {
            return mZoom;
        }
    }

    private ZoomTargetMode mZoomTargetMode = ZoomTargetMode.None;

    private float mZoom = MINZOOM;
    /// <summary>
    /// Starts at -1 and is only meaningful while the mode is not None.
    /// </summary>
    private float mZoomTarget = -1;

    private void updateOrthographicSize()
    {
        // MINZOOM gives MAXSIZE, the widest view, and MAXZOOM gives MINSIZE. Example: zoom 1.15 is
        // halfway, so with MAXSIZE 5.4 the size becomes 4.2.
        float zoomPart = (mZoom - MINZOOM) / (MAXZOOM - MINZOOM);

        mCamera.orthographicSize = MAXSIZE + (MINSIZE - MAXSIZE) * zoomPart;
    }

    private void setZoom(float zoom)
    {
        mZoom = Mathf.Clamp(zoom, MINZOOM, MAXZOOM);

        updateOrthographicSize();
    }
}
