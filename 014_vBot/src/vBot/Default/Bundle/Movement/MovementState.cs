/*
 * Records a character's movement mode as six independent boolean flags plus an integer speed, each
 * exposed through a plain get and set property with no checks. Nothing links the flags, so several
 * of them, such as IsSwimming and IsFlying, can be true at once, and whatever a caller writes is
 * kept unchanged.
 */
using vBot;
using vBot.Core;
using vBot.NavMeshApi;
namespace vBot.Default.Bundle.Movement
{
    class MovementState
    {
        /// <summary>
        /// The fields take the language defaults, so a new MovementState reports every flag false
        /// and Speed 0 until something sets them.
        /// </summary>
        private bool isSprinting;
        private bool isWalking;
        private bool isJumping;
        private bool isCrouching;
        private bool isSwimming;
        private bool isFlying;
        private int speed;
        public bool IsSprinting
        {
            get
            {
                return isSprinting;
            }
            set
            {
                isSprinting = value;
            }
        }
        public bool IsWalking
        {
            get
            {
                return isWalking;
            }
            set
            {
                isWalking = value;
            }
        }
        public bool IsJumping
        {
            get
            {
                return isJumping;
            }
            set
            {
                isJumping = value;
            }
        }
        public bool IsCrouching
        {
            get
            {
                return isCrouching;
            }
            set
            {
                isCrouching = value;
            }
        }
        public bool IsSwimming
        {
            get
            {
                return isSwimming;
            }
            set
            {
                isSwimming = value;
            }
        }
        public bool IsFlying
        {
            get
            {
                return isFlying;
            }
            set
            {
                isFlying = value;
            }
        }
        /// <summary>
        /// Speed accepts any int, including zero and negative values; no unit or range is applied
        /// here.
        /// </summary>
        public int Speed
        {
            get
            {
                return speed;
            }
            set
            {
                speed = value;
            }
        }
    }
}
