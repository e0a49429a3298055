namespace SpaceFighter4.Entities.Pods
{
    class ShieldPod : BasePod
    {
        public ShieldPod(int id)
            :
            base(id,
                "Textures\\Pods\\ShieldPodColor", null, "Textures\\Glow\\ShieldPodGlow",
                "Models\\Pods\\ShieldPod",
                0f, 0f, 0f, 0f, true,
                true)
        {
            mPodType = POD_TYPE.SHIELD;
        }
    }
}
