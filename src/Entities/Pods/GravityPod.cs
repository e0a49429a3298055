namespace SpaceFighter4.Entities.Pods
{
    class GravityPod : BasePod
    {
        public GravityPod(int id)
            :
            base(id,
                "Textures\\Pods\\TacticalPodColor", null, "Textures\\Glow\\TacticalPodGlow",
                "Models\\Pods\\gravitypod",
                0f, 0f, 0f, 0f, true,
                true)
        {
            mPodType = POD_TYPE.GRAVITY;
        }
    }
}
