using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// JointMap3D
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class JointMap3D : Component, IDisposable
    {
        /// <summary>
        /// The instances
        /// </summary>
        private static int instances = 0;

        /// <summary>
        /// Gets or sets the joints.
        /// </summary>
        [DataMember]
        public Dictionary<string, Joint3D> Joints { get; set; }

        /// <summary>
        /// Gets the RigidBody3D parent.
        /// </summary>
        [RequiredComponent]
        private RigidBody3D parentRigidBody3D = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="JointMap3D" /> class.
        /// </summary>
        public JointMap3D() : base("JointMap3D" + instances++)
        {
        }

        /// <summary>
        /// The joint's default values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();

            // Keys are joint ids; AddJoint throws on a duplicate id because Dictionary.Add is
            // used.
            this.Joints = new Dictionary<string, Joint3D>();
        }

        /// <summary>
        /// Adds the joint.
        /// </summary>
        /// <param name="jointId">The constraint identifier.</param>
        /// <param name="joint">The joint.</param>
        /// <returns>Instance of <see cref="JointMap3D"/>.</returns>
        public JointMap3D AddJoint(string jointId, Joint3D joint)
        {
            // The joint is stored even when it cannot be initialized yet; DetachedInitialization
            // initializes it once the owner entity is initialized.
            this.Joints.Add(jointId, joint);

            // Initialize the joint
            if (this.Owner != null && this.Owner.IsInitialized && this.Owner.Scene != null && this.Owner.Scene.PhysicsManager != null && this.Owner.Scene.PhysicsManager.Simulation3D != null)
            {
                this.CallInitializeMethod(ref joint);
            }

            return this;
        }

        /// <summary>
        /// Remove joint.
        /// </summary>
        /// <param name="jointId">Joint id.</param>
        /// <returns>Instance of <see cref="JointMap3D"/>.</returns>
        public JointMap3D RemoveJoint(string jointId)
        {
            // Unknown ids are ignored, so removing twice is harmless.
            if (this.Joints.ContainsKey(jointId))
            {
                var joint = this.Joints[jointId];

                if (joint != null)
                {
                    // Removed from the map before detaching so the map never holds a joint whose
                    // physics joint has been removed.
                    this.Joints.Remove(jointId);
                    // Requires the owner to be in a scene with a physics manager.
                    joint.RemoveJoint(this.Owner.Scene.PhysicsManager.Simulation3D);
                }
            }

            return this;
        }

        /// <summary>
        /// Clear joint map.
        /// </summary>
        /// <returns>Instance of <see cref="JointMap3D"/>.</returns>
        public JointMap3D ClearJoints()
        {
            // Keys are copied first because RemoveJoint changes the dictionary, which would break
            // enumerating it directly.
            string[] keys = this.Joints.Select(j => j.Key).ToArray();
            foreach (var key in keys)
            {
                this.RemoveJoint(key);
            }

            return this;
        }

        /// <summary>
        /// Releases all the resources hold by this component.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribes the handler added in Initialize so the owner entity no longer keeps
            // this component alive through the event.
            this.Owner.EntityInitialized -= this.DetachedInitialization;
        }

        /// <inheridoc />
        protected override void Initialize()
        {
            base.Initialize();

            // Joints added before the entity finishes initializing are set up by this handler.
            this.Owner.EntityInitialized += this.DetachedInitialization;
        }

        /// <inheridoc />
        protected internal override void DeleteDependencies()
        {
            base.DeleteDependencies();
            // Removing the component removes every physics joint it created from the simulation.
            this.ClearJoints();
        }

        /// <summary>
        /// Detached Initialization.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void DetachedInitialization(object sender, EventArgs e)
        {
            foreach (KeyValuePair<string, Joint3D> joint in this.Joints)
            {
                var valueJoint = joint.Value;
                this.CallInitializeMethod(ref valueJoint);
            }
        }

        /// <summary>
        /// Calls the initialize method.
        /// </summary>
        /// <param name="joint">The joint.</param>
        private void CallInitializeMethod(ref Joint3D joint)
        {
            // EntityA is always the owner of this map's rigid body, overriding any value set on
            // the joint.
            joint.EntityA = this.parentRigidBody3D.Owner;

            var pairEntityJoint = joint as PairEntityJoint3D;
            if (pairEntityJoint != null && pairEntityJoint.EntityB != null && !pairEntityJoint.EntityB.IsInitialized)
            {
                // The connected entity is initialized here so the joint can be created now instead
                // of waiting for its EntityInitialized event.
                pairEntityJoint.EntityB.Initialize(true);
            }

            joint.BaseInitialize(this.Owner.Scene.EntityManager, this.Owner.Scene.PhysicsManager.Simulation3D);
        }
    }
}
