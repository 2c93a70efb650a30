/*
 * Renders objects on the Chara layer from an orthographic camera into a render texture and gives
 * that texture, with a strength and color, to the shadow material. When no texture is assigned,
 * Start makes a 2048 square one with a 16-bit depth buffer and records that it owns it.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class ShadowProjector : MonoBehaviour
{
    [Header("影を作るキャラクター")]
    public Transform targetCharacter;

    public Camera shadowCamera;
    public RenderTexture shadowRT;
    public Material shadowMaterial;
    public float cameraHeight = 5.0f;
    public float orthoSize = 1.0f;
    [Range(0f, 1f)]
    public float shadowStrength = 0.6f;
    public Color shadowColor;
    private bool isCreatedRT = false;

    void Start()
    {
        if (shadowRT == null)
        {
            shadowRT = new RenderTexture(2048, 2048, 16, RenderTextureFormat.ARGB32);
            shadowRT.Create();
            isCreatedRT = true;
        }

        if (shadowCamera != null)
        {
            shadowCamera.targetTexture = shadowRT;
            shadowCamera.orthographic = true;          // 並行投影に設定
            shadowCamera.clearFlags = CameraClearFlags.SolidColor;
            // A black background leaves areas without a character black in the texture.
            shadowCamera.backgroundColor = Color.black;
            shadowCamera.cullingMask = LayerMask.GetMask("Chara");
        }

        if (shadowMaterial != null)
        {
            // These values are set only once in Start; later changes to strength or color are not
            // passed on.
            shadowMaterial.SetTexture("_MainTex", shadowRT);
            shadowMaterial.SetFloat("_Strength", shadowStrength);
            shadowMaterial.SetColor("_ShadowColor", shadowColor);
        }
    }

    void OnDestroy()
    {
        // Only the texture made in Start is freed; an assigned one belongs to its asset.
        if (isCreatedRT)
        {
            Destroy(shadowRT);
        }
    }
}
