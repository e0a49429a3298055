// ShieldShader: the shield bubble, drawn additively. Color times Pulse, stronger towards the rim,
// where the view-space normal turns away from Direction (the view axis). Matrices are XNA's: a row
// vector times the matrix. MonoGame sets posFixup (render-target flip, half-pixel offset).
//! technique ShieldShaderTechnique
//! matrix World vs_uniforms_vec4 0
//! matrix View vs_uniforms_vec4 4
//! matrix Projection vs_uniforms_vec4 8
//! vector3 Direction ps_uniforms_vec4 0
//! vector3 Color ps_uniforms_vec4 1
//! float Pulse ps_uniforms_vec4 2
//! attribute a_position Position 0
//! attribute a_normal Normal 0
//! vertex
uniform vec4 vs_uniforms_vec4[12];
uniform vec4 posFixup;
attribute vec4 a_position;
attribute vec4 a_normal;
varying vec3 v_normal;

void main()
{
    mat4 world = mat4(vs_uniforms_vec4[0], vs_uniforms_vec4[1], vs_uniforms_vec4[2], vs_uniforms_vec4[3]);
    mat4 view = mat4(vs_uniforms_vec4[4], vs_uniforms_vec4[5], vs_uniforms_vec4[6], vs_uniforms_vec4[7]);
    mat4 projection = mat4(vs_uniforms_vec4[8], vs_uniforms_vec4[9], vs_uniforms_vec4[10], vs_uniforms_vec4[11]);

    gl_Position = vec4(a_position.xyz, 1.0) * world * view * projection;
    v_normal = (vec4(a_normal.xyz, 0.0) * world * view).xyz;

    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
//! pixel
#ifdef GL_ES
precision mediump float;
#endif
uniform vec4 ps_uniforms_vec4[3];
varying vec3 v_normal;

void main()
{
    float facing = abs(dot(normalize(v_normal), normalize(ps_uniforms_vec4[0].xyz)));
    float rim = 0.25 + 0.75 * (1.0 - facing);
    gl_FragColor = vec4(ps_uniforms_vec4[1].xyz, ps_uniforms_vec4[2].x * rim);
}
