/*
 * The remote's behaviour on its prefab. Pressing it (the game calls ItemActivate on the holder's
 * machine) starts a charge when the remote is not charging, not used up and not cooling down: the
 * glow parts light up and the beep loops for Plugin.ChargeTime seconds. Update then asks the host for
 * the swap through SwapNetwork and turns the glow off. OnSwapped runs on every client once the host
 * has swapped: it stores the uses left that the host counted, starts the cooldown and plays the
 * swap sound.
 */
using UnityEngine;

namespace SwapRemoteMod
{
    internal class SwapRemoteItem : GrabbableObject
    {
        public AudioSource audioSource;
        /// <summary>Renderers whose material gets a red emissive colour while the remote charges.</summary>
        public Renderer[] glowParts;

        private bool _charging;
        private float _chargeEnd;
        private float _lastSwapTime = float.NegativeInfinity;
        /// <summary>-1 until the host first reports a count; until then the configured Uses apply.</summary>
        private int _usesLeft = -1;

        internal int UsesLeft => _usesLeft < 0 ? Plugin.Uses.Value : _usesLeft;

        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            base.ItemActivate(used, buttonDown);
            if (_charging || GameMemberAccessor.Get(this, "itemUsedUp") is true || Time.time < _lastSwapTime + Plugin.Cooldown.Value) return;
            _charging = true;
            _chargeEnd = Time.time + Plugin.ChargeTime.Value;
            Glow(Color.red);
            if (RemoteFactory.BeepClip != null)
            {
                audioSource.clip = RemoteFactory.BeepClip;
                audioSource.loop = true;
                audioSource.Play();
            }
        }

        public override void Update()
        {
            base.Update();
            if (!_charging || Time.time < _chargeEnd) return;
            _charging = false;
            audioSource.Stop();
            Glow(Color.black);
            SwapNetwork.RequestSwap(this);
        }

        internal void OnSwapped(int usesLeft)
        {
            _usesLeft = usesLeft;
            _lastSwapTime = Time.time;
            GameMemberAccessor.Set(this, "itemUsedUp", usesLeft <= 0);
            if (RemoteFactory.SwapClip != null) audioSource.PlayOneShot(RemoteFactory.SwapClip);
        }

        private void Glow(Color color)
        {
            foreach (Renderer part in glowParts)
            {
                if (part != null && part.sharedMaterial != null) part.sharedMaterial.SetColor("_EmissiveColor", color);
            }
        }
    }
}
