/*
 * Keeps a square RenderTexture filled from the `cam` camera, also in the editor. The camera
 * renders by hand each time this object's renderer is about to be drawn. The texture is made when
 * the component is enabled and destroyed when it is disabled.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MirrorView : MonoBehaviour
{
	public Camera cam;

	public RenderTexture m_ReflectionTexture = null;

    public int m_TextureSize = 256;


    void OnEnable()
    {
        cam.hideFlags = HideFlags.None;

        m_ReflectionTexture = new RenderTexture(m_TextureSize, m_TextureSize, 8);
        m_ReflectionTexture.name = "__MirrorReflection" + GetInstanceID();
        m_ReflectionTexture.isPowerOfTwo = true;
        // DontSave keeps this texture out of saved scenes, so OnDisable must destroy it or it
        // stays in memory.
        m_ReflectionTexture.hideFlags = HideFlags.DontSave;

        cam.targetTexture = m_ReflectionTexture;
    } 
    
    public void OnWillRenderObject()
    {
        if(!enabled ){
            return;
        }
        cam.Render();
    }

    void OnDisable()
    {
        if (m_ReflectionTexture)
        {
            DestroyImmediate(m_ReflectionTexture);
            m_ReflectionTexture = null;
        }
    }

}
