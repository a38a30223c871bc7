Shader "Hidden/BWDiffuse" {
    Properties {
        _MainTex ("Base (RGB)", 2D) = "white" {}
        _bwBlend ("Black and white blend", Range(0, 1)) = 0
    }
    SubShader {
        Pass {
            CGPROGRAM
            #pragma vertex vert_img
            #pragma fragment frag
            #include "UnityCG.cginc"

            sampler2D _MainTex;
            float _bwBlend;

            float4 frag (v2f_img i) : COLOR {
                float4 c = tex2D(_MainTex, i.uv);
                float grey = dot(c.rgb, float3(0.3, 0.59, 0.11));
                c.rgb = lerp(c.rgb, grey.xxx, _bwBlend);
                return c;
            }
            ENDCG
        }
    }
}
