// Stand-in for Final IK (RootMotion.FinalIK): the components hold their settings and solve nothing.
using System;
using UnityEngine;

namespace RootMotion.FinalIK {
	[Serializable]
	public class IKSolver {
		public Transform target;

		/// <summary>
		/// Does nothing here; in Final IK this sets the solver's IKPositionWeight.
		/// </summary>
		public void SetIKPositionWeight(float weight) { }
	}

	[Serializable]
	public class IKSolverFABRIK : IKSolver {
		public float tolerance;
		public bool useRotationLimits;
	}

	[Serializable]
	public class IKSolverLimb : IKSolver {
		public enum BendModifier { Target, Arm, Goal }

		public BendModifier bendModifier;
		public float bendModifierWeight;
		public Transform bendGoal;

		/// <summary>
		/// Likewise empty; Final IK's version sets IKRotationWeight.
		/// </summary>
		public void SetIKRotationWeight(float weight) { }
	}

	[Serializable]
	public class IKSolverLookAt : IKSolver {
		public float bodyWeight;
		public float headWeight;
		public float eyesWeight;
	}

	[Serializable]
	public class BipedIKSolvers {
		public IKSolverFABRIK spine = new IKSolverFABRIK();
		public IKSolverLimb rightHand = new IKSolverLimb();
		public IKSolverLimb leftHand = new IKSolverLimb();
		public IKSolverLimb rightFoot = new IKSolverLimb();
		public IKSolverLimb leftFoot = new IKSolverLimb();
		public IKSolverLookAt lookAt = new IKSolverLookAt();
	}

	public class BipedIK : MonoBehaviour {
		public BipedIKSolvers solvers = new BipedIKSolvers();
	}

	[Serializable]
	public class IKEffector {
		public Transform target;
		public float positionWeight;
		public float rotationWeight;
	}

	[Serializable]
	public class IKSolverFullBodyBiped {
		public IKEffector bodyEffector = new IKEffector();
		public IKEffector rightHandEffector = new IKEffector();
		public IKEffector leftHandEffector = new IKEffector();
		public IKEffector rightFootEffector = new IKEffector();
		public IKEffector leftFootEffector = new IKEffector();
	}

	public class FullBodyBipedIK : MonoBehaviour {
		public IKSolverFullBodyBiped solver = new IKSolverFullBodyBiped();
	}
}
