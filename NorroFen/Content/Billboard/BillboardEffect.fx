// Billboard effects: GameBillboard (NorroFenBillboard, quads already in world space) and CylBillboard
// (SvTerrainBillboard, four vertices at the plant's base turned to the camera around the up axis).
// Both are drawn twice: xAlphaTestDirection 1 keeps texels with alpha >= xAlphaTestValue (opaque
// pass), -1 keeps the rest (blended pass).

float4x4 xWorld;
float4x4 xWorldViewProjection;
float3 xCameraPosition;
float3 xAmbientColor;
bool xEnableLighting;
float3 xLightDirection;
float3 xLightColor;
float xWindTime;
float xWindAmount;
float xBillboardWidth;
float xBillboardHeight;
float xAlphaTestDirection;

static const float xAlphaTestValue = 0.9;

Texture xTexture;
sampler TextureSampler = sampler_state { texture = <xTexture>; MinFilter = Linear; MagFilter = Linear; MipFilter = Linear; AddressU = Clamp; AddressV = Clamp; };
Texture xBillboard1Texture;
sampler Billboard1Sampler = sampler_state { texture = <xBillboard1Texture>; MinFilter = Linear; MagFilter = Linear; MipFilter = Linear; AddressU = Clamp; AddressV = Clamp; };
Texture xBillboard2Texture;
sampler Billboard2Sampler = sampler_state { texture = <xBillboard2Texture>; MinFilter = Linear; MagFilter = Linear; MipFilter = Linear; AddressU = Clamp; AddressV = Clamp; };
Texture xBillboard3Texture;
sampler Billboard3Sampler = sampler_state { texture = <xBillboard3Texture>; MinFilter = Linear; MagFilter = Linear; MipFilter = Linear; AddressU = Clamp; AddressV = Clamp; };
Texture xBillboard4Texture;
sampler Billboard4Sampler = sampler_state { texture = <xBillboard4Texture>; MinFilter = Linear; MagFilter = Linear; MipFilter = Linear; AddressU = Clamp; AddressV = Clamp; };

struct BillboardVertexOut
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
    float4 Light : COLOR0;
    float Extra : TEXCOORD1;
};

// Unlit billboards keep the texture's own colour; lit ones get ambient plus two-sided diffuse.
float4 Lighting(float3 normal)
{
    if (!xEnableLighting)
        return float4(1, 1, 1, 1);
    float3 worldNormal = normalize(mul(float4(normal, 0), xWorld).xyz);
    float3 light = xAmbientColor + abs(dot(worldNormal, -xLightDirection)) * xLightColor;
    return float4(saturate(light), 1);
}

// The top edge (v = 0) sways with the wind; phase gives each billboard its own rhythm.
float WindSway(float v, float phase)
{
    return (1 - v) * sin(xWindTime * 3 + phase) * xWindAmount * 0.1;
}

BillboardVertexOut GameBillboardVS(float4 inPos : POSITION0, float3 inNormal : NORMAL0, float2 inTexCoord : TEXCOORD0, float inSelected : TEXCOORD1)
{
    BillboardVertexOut result;
    float4 position = mul(inPos, xWorld);
    float sway = WindSway(inTexCoord.y, position.x * 0.5 + position.z * 0.5);
    position.x += sway;
    position.z += sway * 0.5;
    result.Position = mul(position, xWorldViewProjection);
    result.TexCoord = inTexCoord;
    result.Light = Lighting(inNormal);
    result.Extra = inSelected;
    return result;
}

float4 GameBillboardPS(BillboardVertexOut pin) : COLOR0
{
    float4 color = tex2D(TextureSampler, pin.TexCoord);
    clip((color.a - xAlphaTestValue) * xAlphaTestDirection);
    color.rgb *= pin.Light.rgb;
    // A billboard selected in the editor is tinted red.
    color.rgb = lerp(color.rgb, float3(1, 0.2, 0.2), pin.Extra * 0.5);
    return color;
}

BillboardVertexOut CylBillboardVS(float4 inPos : POSITION0, float3 inNormal : NORMAL0, float2 inTexCoord : TEXCOORD0, float inWeight : TEXCOORD1, float inRandom : TEXCOORD2)
{
    BillboardVertexOut result;
    float3 center = mul(inPos, xWorld).xyz;
    float3 up = float3(0, 1, 0);
    float3 side = normalize(cross(center - xCameraPosition, up));
    float3 position = center + (inTexCoord.x - 0.5) * xBillboardWidth * side + (1 - inTexCoord.y) * xBillboardHeight * up;
    position += WindSway(inTexCoord.y, inRandom * 6.28) * xBillboardHeight * side;
    result.Position = mul(float4(position, 1), xWorldViewProjection);
    result.TexCoord = inTexCoord;
    result.Light = Lighting(inNormal);
    result.Extra = inWeight;
    return result;
}

// The vertex's texture weight (0..3) picks one of the four textures.
float4 CylBillboardPS(BillboardVertexOut pin) : COLOR0
{
    float4 color = tex2D(Billboard1Sampler, pin.TexCoord);
    if (pin.Extra > 2.5)
        color = tex2D(Billboard4Sampler, pin.TexCoord);
    else if (pin.Extra > 1.5)
        color = tex2D(Billboard3Sampler, pin.TexCoord);
    else if (pin.Extra > 0.5)
        color = tex2D(Billboard2Sampler, pin.TexCoord);
    clip((color.a - xAlphaTestValue) * xAlphaTestDirection);
    color.rgb *= pin.Light.rgb;
    return color;
}

technique GameBillboard
{
    pass Pass0
    {
        VertexShader = compile vs_2_0 GameBillboardVS();
        PixelShader = compile ps_2_0 GameBillboardPS();
    }
}

technique CylBillboard
{
    pass Pass0
    {
        VertexShader = compile vs_2_0 CylBillboardVS();
        PixelShader = compile ps_2_0 CylBillboardPS();
    }
}
