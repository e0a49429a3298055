// UnunShader: the game's model shader. The colour texture lit by one directional light (the normal
// map bends the normal in tangent space), plus the glow texture times GlowValue. LightDirection
// points towards the light and is normalised here. Matrices are XNA's: a row vector times the matrix.
// MonoGame sets posFixup (render-target flip, half-pixel offset).
//! technique NormalMappingTechnique
//! matrix World vs_uniforms_vec4 0
//! matrix View vs_uniforms_vec4 4
//! matrix Projection vs_uniforms_vec4 8
//! vector3 LightDirection ps_uniforms_vec4 0
//! float GlowValue ps_uniforms_vec4 1
//! texture ColorTexture 0
//! texture NormalMap 1
//! texture GlowTexture 2
//! attribute a_position Position 0
//! attribute a_normal Normal 0
//! attribute a_texcoord TextureCoordinate 0
//! attribute a_tangent Tangent 0
//! attribute a_binormal Binormal 0
//! vertex
uniform vec4 vs_uniforms_vec4[12];
uniform vec4 posFixup;
attribute vec4 a_position;
attribute vec4 a_normal;
attribute vec4 a_texcoord;
attribute vec4 a_tangent;
attribute vec4 a_binormal;
varying vec2 v_texcoord;
varying vec3 v_normal;
varying vec3 v_tangent;
varying vec3 v_binormal;

void main()
{
    mat4 world = mat4(vs_uniforms_vec4[0], vs_uniforms_vec4[1], vs_uniforms_vec4[2], vs_uniforms_vec4[3]);
    mat4 view = mat4(vs_uniforms_vec4[4], vs_uniforms_vec4[5], vs_uniforms_vec4[6], vs_uniforms_vec4[7]);
    mat4 projection = mat4(vs_uniforms_vec4[8], vs_uniforms_vec4[9], vs_uniforms_vec4[10], vs_uniforms_vec4[11]);

    gl_Position = vec4(a_position.xyz, 1.0) * world * view * projection;
    v_texcoord = a_texcoord.xy;
    v_normal = (vec4(a_normal.xyz, 0.0) * world).xyz;
    v_tangent = (vec4(a_tangent.xyz, 0.0) * world).xyz;
    v_binormal = (vec4(a_binormal.xyz, 0.0) * world).xyz;

    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
//! pixel
#ifdef GL_ES
precision mediump float;
#endif
uniform vec4 ps_uniforms_vec4[2];
uniform sampler2D ColorTexture;
uniform sampler2D NormalMap;
uniform sampler2D GlowTexture;
varying vec2 v_texcoord;
varying vec3 v_normal;
varying vec3 v_tangent;
varying vec3 v_binormal;

void main()
{
    vec3 bump = texture2D(NormalMap, v_texcoord).xyz * 2.0 - 1.0;
    vec3 normal = normalize(bump.x * v_tangent + bump.y * v_binormal + bump.z * v_normal);
    vec3 light = normalize(ps_uniforms_vec4[0].xyz);
    float diffuse = max(dot(normal, light), 0.0);

    vec4 color = texture2D(ColorTexture, v_texcoord);
    vec3 glow = texture2D(GlowTexture, v_texcoord).rgb * ps_uniforms_vec4[1].x;
    gl_FragColor = vec4(color.rgb * (0.35 + 0.65 * diffuse) + glow, color.a);
}
