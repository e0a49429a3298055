namespace SpaceFighter4.Entities.Pods
{
    class WeaponPod : BasePod
    {
        public WeaponPod(int id)
            :
            base(id,
                "Textures\\Pods\\WeaponPodColor", null, "Textures\\Glow\\WeaponPodGlow",
                "Models\\Pods\\WeaponPod",
                0f, 0f, 0f, 0f, true,
                true)
        {
            mPodType = POD_TYPE.WEAPON;
        }
    }
}
