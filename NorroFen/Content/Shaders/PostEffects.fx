// Post effects of NorroFenRenderTarget, applied to each view's image through SpriteBatch:
// pixel-shader-only passes reading the sprite texture (unit 0) and the sprite colour.

sampler TextureSampler : register(s0);

static const float3 Luminance = float3(0.299, 0.587, 0.114);
static const float PixelStep = 0.002;

float4 NonePS(float4 color : COLOR0, float2 texCoord : TEXCOORD0) : COLOR0
{
    return tex2D(TextureSampler, texCoord) * color;
}

// Average of the texel and its four diagonal neighbours.
float4 BlurPS(float4 color : COLOR0, float2 texCoord : TEXCOORD0) : COLOR0
{
    float4 sum = tex2D(TextureSampler, texCoord);
    sum += tex2D(TextureSampler, texCoord + float2(PixelStep, PixelStep));
    sum += tex2D(TextureSampler, texCoord + float2(-PixelStep, PixelStep));
    sum += tex2D(TextureSampler, texCoord + float2(PixelStep, -PixelStep));
    sum += tex2D(TextureSampler, texCoord + float2(-PixelStep, -PixelStep));
    return sum / 5 * color;
}

// Grey relief: brightness difference along the diagonal around mid grey.
float4 EmbossedPS(float4 color : COLOR0, float2 texCoord : TEXCOORD0) : COLOR0
{
    float3 before = tex2D(TextureSampler, texCoord - float2(PixelStep, PixelStep)).rgb;
    float3 after = tex2D(TextureSampler, texCoord + float2(PixelStep, PixelStep)).rgb;
    float grey = 0.5 + dot(before - after, Luminance) * 2;
    return float4(grey, grey, grey, 1) * color;
}

float4 GrayScalePS(float4 color : COLOR0, float2 texCoord : TEXCOORD0) : COLOR0
{
    float4 texel = tex2D(TextureSampler, texCoord);
    float grey = dot(texel.rgb, Luminance);
    return float4(grey, grey, grey, texel.a) * color;
}

// Chalk on a blackboard: brightness edges drawn white over dark green.
float4 ChalkPS(float4 color : COLOR0, float2 texCoord : TEXCOORD0) : COLOR0
{
    float centre = dot(tex2D(TextureSampler, texCoord).rgb, Luminance);
    float right = dot(tex2D(TextureSampler, texCoord + float2(PixelStep, 0)).rgb, Luminance);
    float down = dot(tex2D(TextureSampler, texCoord + float2(0, PixelStep)).rgb, Luminance);
    float chalk = saturate((abs(centre - right) + abs(centre - down)) * 6 + centre * 0.2);
    return float4(lerp(float3(0.1, 0.18, 0.12), float3(1, 1, 1), chalk), 1) * color;
}

// Rows and columns shifted along sine waves.
float4 WavyPS(float4 color : COLOR0, float2 texCoord : TEXCOORD0) : COLOR0
{
    float2 wave = float2(sin(texCoord.y * 40), cos(texCoord.x * 40)) * 0.005;
    return tex2D(TextureSampler, texCoord + wave) * color;
}

technique NoneEffect { pass Pass0 { PixelShader = compile ps_2_0 NonePS(); } }
technique BlurEffect { pass Pass0 { PixelShader = compile ps_2_0 BlurPS(); } }
technique EmbossedEffect { pass Pass0 { PixelShader = compile ps_2_0 EmbossedPS(); } }
technique GrayScaleEffect { pass Pass0 { PixelShader = compile ps_2_0 GrayScalePS(); } }
technique ChalkEffect { pass Pass0 { PixelShader = compile ps_2_0 ChalkPS(); } }
technique WavyEffect { pass Pass0 { PixelShader = compile ps_2_0 WavyPS(); } }
