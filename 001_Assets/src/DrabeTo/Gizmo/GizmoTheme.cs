/*
 * Holds the gizmo materials, colours and size settings, and binds a material with its colour just
 * before each draw. Awake creates any material not already assigned, with depth writing off and
 * the depth test always passing, so gizmos draw over scene geometry. Axis colours are picked by
 * axis index, and the hover colour takes precedence over them.
 */
using UnityEngine;

namespace DrabeTo.Gizmo
{
    public class GizmoTheme : MonoBehaviour
    {
        public Material Simple;
        public Material Solid;
        public Material Torus;

        /// <summary>
        /// Indexed 0 to 3 by ColorForAxis; the fourth entry is the fallback for handles that have
        /// no axis.
        /// </summary>
        public Color[] AxisColor = new[]
        {
            ColorEx.FromByteValues(219, 62, 29, 255),
            ColorEx.FromByteValues(154, 243, 72, 255),
            ColorEx.FromByteValues(58, 122, 248, 255),
            ColorEx.FromByteValues(204, 204, 204, 255)
        };

        public Color BoundsColor = ColorEx.FromByteValues(0, 255, 255, 225);
        public Color HoverColor = ColorEx.FromByteValues(255, 252, 51, 255);
        public Color CamXYRotateBorder = Color.white;

        public float RtAxisRadius = 1f;
        public float MvAxisStart = 0.5f;
        public float MvAxisLength = 1.3f;
        public float ScAxisStart = 1f;
        public float ScAxisLength = 1.3f;
        public float AxisCapSize = 0.17f;
        public float AxisThicknessRatio = 0.3f;
        public int NumSphereBorderPoints = 127;
        public float BorderCircleCullAlphaScale = 0.15f;
        public float UniformScCapScale = 1f;
        public float LightIntensity = 1.1f;
        public float DragSensitivity = 2.5f;
        public float PrimaryScale = 2f; //some magic value to give the unit size in world space, size independent of distance from camera.

        void Awake()
        {
            if (Simple == null)
            {
                Simple = new Material(Shader.Find("RTUnityApp/SimpleColor"));
                Simple.SetInt("_ZWrite", 0); //OFF
                Simple.SetInt("_ZTest", (int) UnityEngine.Rendering.CompareFunction.Always);
                Simple.SetInt("_CullMode", (int) UnityEngine.Rendering.CullMode.Off);
            }
            
            if (Solid == null)
            {
                Solid = new Material(Shader.Find("RTUnityApp/GizmoSolidHandle"));
                // Only materials created here go through resetMaterial; materials assigned
                // beforehand are used as they are.
                resetMaterial(Solid);
            }
            
            if (Torus == null)
            {
                Torus = new Material(Shader.Find("RTUnityApp/TorusCull"));
                resetMaterial(Torus);
                Torus.SetInt("_OrthoCam", 0); //turn off ortho stuff
            }
        }

        /// <summary>
        /// Requires Awake to have run, since Solid and Torus are null before it unless they were
        /// assigned.
        /// </summary>
        public void SetLightDir(Vector3 lightDir)
        {
            Solid.SetVector("_LightDir", lightDir);
            Torus.SetVector("_LightDir", lightDir);
            Torus.SetVector("_CamLook", lightDir);
        }

        void resetMaterial(Material mat)
        {
            mat.SetInt("_ZWrite", 0); //OFF
            mat.SetInt("_ZTest", (int) UnityEngine.Rendering.CompareFunction.Always);
            mat.SetInt("_CullMode", (int) UnityEngine.Rendering.CullMode.Back);

            mat.SetInt("_IsLit", 1);
            // LightIntensity is copied into the material only here, so later changes to the field
            // do not reach it.
            mat.SetFloat("_LightIntensity", LightIntensity);
            mat.SetColor("_Color", Color.white);
        }

        public Color ColorForAxis(bool isHovered, int axis)
        {
            if (isHovered)
                return HoverColor;
            
            // Hovering overrides the axis colour; the default axis of -1 falls back to index 3.
            if(axis >= 0 && axis <= 3)
                return AxisColor[axis];
            
            return AxisColor[3]; //gray
        }
        

        public bool BindSolidMaterial(bool isHovered, int axis = -1)
        {
            Material material = Solid;
            Color col = ColorForAxis(isHovered, axis);
            material.SetColor("_Color", col);
            // SetPass binds the shared material for the next draw, so the colour must be set
            // before it, and the draw must follow before any other bind.
            material.SetPass(0);
            return true;
        }

        public bool BindColorMaterial(Color color, float alphaScale = 1f)
        {
            // The color argument is a struct copy, so scaling its alpha leaves the caller's value
            // unchanged; alphaScale 0.3 on an alpha of 1 gives 0.3.
            color.a *= alphaScale;
            Simple.SetColor("_Color", color);
            Simple.SetPass(0);
            return true;
        }

        public Material GetTorusMaterial(bool isHovered, int axis = -1)
        {
            Material material = Torus;
            material.SetColor("_Color", ColorForAxis(isHovered, axis));
            material.SetPass(0);
            // Returned so that the caller can set more properties and call SetPass again before
            // drawing.
            return material;
        }


    }
}
