// Sky effects of NorroFenSkyDome. The dome technique comes first: the dome draws with the
// effect's default technique, the box selects "SkyBox" on its clones.

float4x4 xWorldViewProjection;
float4 xTopColor;
float4 xBottomColor;
float xCloudIntensity;
float xStarsIntensity;
float2 xStarsMoveFactor;

float4x4 xWorld;
float4x4 xView;
float4x4 xProjection;

Texture xTextureCloud;
sampler CloudSampler = sampler_state { texture = <xTextureCloud>; MinFilter = Linear; MagFilter = Linear; MipFilter = Linear; AddressU = Wrap; AddressV = Wrap; };
Texture xTextureStars;
sampler StarsSampler = sampler_state { texture = <xTextureStars>; MinFilter = Linear; MagFilter = Linear; MipFilter = Linear; AddressU = Wrap; AddressV = Wrap; };
Texture xTextureBox;
sampler BoxSampler = sampler_state { texture = <xTextureBox>; MinFilter = Linear; MagFilter = Linear; MipFilter = Linear; AddressU = Clamp; AddressV = Clamp; };

struct SkyDomeVertexOut
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
    float Height : TEXCOORD1;
};

SkyDomeVertexOut SkyDomeVS(float4 inPos : POSITION0, float2 inTexCoord : TEXCOORD0)
{
    SkyDomeVertexOut result;
    result.Position = mul(inPos, xWorldViewProjection);
    result.TexCoord = inTexCoord;
    // Elevation of the vertex seen from the dome's origin: 0 at the horizon, 1 at the zenith.
    result.Height = saturate(inPos.y / max(length(inPos.xyz), 0.0001));
    return result;
}

float4 SkyDomePS(SkyDomeVertexOut pin) : COLOR0
{
    float4 color = lerp(xBottomColor, xTopColor, pin.Height);
    float4 stars = tex2D(StarsSampler, pin.TexCoord + xStarsMoveFactor * 0.1);
    float4 cloud = tex2D(CloudSampler, pin.TexCoord);
    color.rgb += stars.rgb * stars.a * xStarsIntensity * (1 - cloud.a);
    color.rgb = lerp(color.rgb, cloud.rgb * xCloudIntensity, cloud.a);
    color.a = 1;
    return color;
}

struct SkyBoxVertexOut
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
};

SkyBoxVertexOut SkyBoxVS(float4 inPos : POSITION0, float2 inTexCoord : TEXCOORD0)
{
    SkyBoxVertexOut result;
    result.Position = mul(mul(mul(inPos, xWorld), xView), xProjection);
    result.TexCoord = inTexCoord;
    return result;
}

float4 SkyBoxPS(float2 texCoord : TEXCOORD0) : COLOR0
{
    return tex2D(BoxSampler, texCoord);
}

technique SkyDome
{
    pass Pass0
    {
        VertexShader = compile vs_2_0 SkyDomeVS();
        PixelShader = compile ps_2_0 SkyDomePS();
    }
}

technique SkyBox
{
    pass Pass0
    {
        VertexShader = compile vs_2_0 SkyBoxVS();
        PixelShader = compile ps_2_0 SkyBoxPS();
    }
}
