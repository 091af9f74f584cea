/*
 * Routes damage to destroyable controllers registered by Transform and re-raises their destruction
 * as one Destroyed event. Two dictionaries hold the same pairs in both directions, so
 * deregistering by controller can find the transform key.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Container;

namespace Common.DamageSystem
{
	public sealed class DestroyableManager : IContainerItem, IDisposable
	{
		/// <summary>
		/// Starts with an empty handler so it can be raised with no subscribers.
		/// </summary>
		public event Action<IDestroyableController> 	Destroyed = (a) => {};

		/// <summary>
		/// Controller currently being damaged; OnDestroyed reads it to know which controller to
		/// report.
		/// </summary>
		IDestroyableController 		takeDamageController;

		readonly IDictionary<Transform, IDestroyableController>			destroyableControllers;
		readonly IDictionary<IDestroyableController, Transform>			destroyableTransforms;


		public DestroyableManager()
		{
			destroyableControllers 	= new Dictionary<Transform, IDestroyableController>();
			destroyableTransforms 	= new Dictionary<IDestroyableController, Transform>();
		}

		public bool TakeDamage(Transform target, float damage, bool enemy)
		{
			if(target == null)
				return false;
			
			takeDamageController = null;
			if(destroyableControllers.TryGetValue(target, out takeDamageController))
			{
				// Damage only lands when the target is mortal and its Enemy flag differs from the
				// attacker's, so same-side hits return false.
				if(!takeDamageController.IsImmortal && enemy != takeDamageController.DestroyableModel.Enemy)
				{
					// The handler is attached only for this one call, so Destroyed fires only for
					// destruction raised synchronously inside TakeDamage.
					takeDamageController.DestroyableModel.Destroyed += OnDestroyed;
					takeDamageController.DestroyableModel.TakeDamage(damage);
					takeDamageController.DestroyableModel.Destroyed -= OnDestroyed;

					return true;
				}
			}

			return false;
		}

		public bool IsRegistered(Transform target)
		{
			return destroyableControllers.ContainsKey(target);
		}

		public void RegisterDestroyable(IDestroyableController destroyableController, Transform target)
		{
			destroyableControllers[target] 						    = destroyableController;
			destroyableTransforms[destroyableController]            = target;
		}

		public void DeregisterDestroyable(IDestroyableController destroyableController)
		{
			if(!destroyableTransforms.ContainsKey(destroyableController))
				return;

			var transform = destroyableTransforms[destroyableController];
			destroyableControllers.Remove(transform);
            destroyableTransforms.Remove(destroyableController);
		}

		void OnDestroyed()
		{
			if(takeDamageController != null)
				Destroyed(takeDamageController);
		}

		Type IContainerItem.ItemType
		{
			get { return typeof(DestroyableManager); }
		}

		void IDisposable.Dispose()
		{
		
		}
    }
}
