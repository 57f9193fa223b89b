/*
 * Makes still images of cars for multiplayer screens. Each call builds a car from its Resources
 * prefab under a fixed anchor and applies a color, decal and tires. An orthographic camera then
 * renders the car into a temporary RenderTexture, which is read back into a new Texture2D. The car
 * object is then destroyed, and the caller gets the texture.
 */
using UnityEngine;

public class MultiPlayerRenderCamera : MonoBehaviour
{

    public Transform carPosTransform;
    public GameObject carGO;
    public CarController carController;
    public Camera camOrtho;

    static MultiPlayerRenderCamera _instance;
    public static MultiPlayerRenderCamera instance {
        get {
            // Falls back to a scene search when instance is read before this object's Awake has
            // run.
            if (_instance == null) {
                _instance = GameObject.FindObjectOfType<MultiPlayerRenderCamera>();
            }
            return _instance;
        }
    }

    void Awake(){
        _instance = this;
    }

    public Texture2D getCarTexture(MultiPlayerCarData carData){
        // Hides a car already under the anchor so it does not show up in the snapshot; it is not
        // turned back on afterwards.
        if (carPosTransform.childCount > 0)
        {
            carPosTransform.GetChild(0).gameObject.SetActive(false);
        }

        carGO = Instantiate(Resources.Load("Cars/" + carData.CarModel) as GameObject) as GameObject;
        carController = carGO.GetComponent<CarController>();
        carController.headlight.SetActive(false);
        carController.stoplight.SetActive(false);

        carGO.transform.SetParent(carPosTransform);
        carGO.transform.localPosition = Vector3.zero;
        carGO.transform.localRotation = Quaternion.identity;

        // The color, decal and tire IDs index the prefab's own option lists, so they must be valid
        // for that car model.
        carController.setColor(carController.carData.availableColors[carData.ColorID]);
        carController.setDecal(carController.carData.availableDecals[carData.DecalID]);
        carController.setTires(carController.carData.availableTires[carData.TireID]);

        RenderTexture rt = RenderTexture.GetTemporary(600, 570, 24, RenderTextureFormat.ARGB32);
        Texture2D temp = new Texture2D(600, 570, TextureFormat.ARGB32, false);
        RenderTexture.active = rt;
        camOrtho.targetTexture = rt;
        // Clears color and depth to fully transparent black, so only the car has alpha in the
        // image.
        GL.Clear(true, true, new Color(0, 0, 0, 0), 0f);
        camOrtho.Render();
        // ReadPixels copies from RenderTexture.active, which was set to rt above; Apply uploads
        // the copied pixels to the GPU.
        temp.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
        temp.Apply();
        RenderTexture.ReleaseTemporary(rt);
        // Destroy takes effect at the end of the frame, after the render and readback here are
        // done.
        Destroy(carGO);

        return temp;
    }

    /// <summary>
    /// Same as the car-data overload, but uses each option list's first entry, a smaller 360×340
    /// size and a 16-bit depth buffer.
    /// </summary>
    public Texture2D getCarTexture(string carModel){
        if (carPosTransform.childCount > 0)
        {
            carPosTransform.GetChild(0).gameObject.SetActive(false);
        }

        carGO = Instantiate(Resources.Load("Cars/" + carModel) as GameObject) as GameObject;
        carController = carGO.GetComponent<CarController>();
        carController.headlight.SetActive(false);
        carController.stoplight.SetActive(false);

        carGO.transform.SetParent(carPosTransform);
        carGO.transform.localPosition = Vector3.zero;
        carGO.transform.localRotation = Quaternion.identity;

        carController.setColor(carController.carData.availableColors[0]);
        carController.setDecal(carController.carData.availableDecals[0]);
        carController.setTires(carController.carData.availableTires[0]);

        RenderTexture rt = RenderTexture.GetTemporary(360, 340, 16, RenderTextureFormat.ARGB32);
        RenderTexture.active = rt;
        camOrtho.targetTexture = rt;
        GL.Clear(true, true, new Color(0, 0, 0, 0), 0f);
        camOrtho.Render();
        Texture2D temp = new Texture2D(360, 340, TextureFormat.ARGB32, false);
        temp.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
        temp.Apply();
        RenderTexture.ReleaseTemporary(rt);
        Destroy(carGO);

        return temp;
    }
}
