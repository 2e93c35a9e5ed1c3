/*
 * Stands in for a framework plugin by generating an implementation of its interface and routing
 * every call to the real plugin once that plugin is found and running. Create looks the plugin up
 * at once and also listens for plugin-start events, so a target that loads later is picked up
 * then. Before each forwarded call, Invoke blocks until the target exists and reports a running
 * condition. Each of these two waits has its own timeout, and InvalidOperationException is thrown
 * if either one fails.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Interfaces;
using DCF.Common.ErrorHandling;
using DCF.Interfaces;

namespace Torritix.DTM.Client.Platinum
{
	public class RemotePluginProxy : DispatchProxy
	{
		/// <summary>
		/// Each wait starts its own timer, so with the defaults a single call can block for up to
		/// about 20 seconds.
		/// </summary>
		public TimeSpan InitializationTimeout { get; set; } = TimeSpan.FromSeconds( 10 );
		public TimeSpan AvailabilityTimeout { get; set; } = TimeSpan.FromSeconds( 10 );


		private Type _pluginType;
		private IAgent _agent;
		private IFrameworkPlugin _service;
		/// <summary>
		/// Updated by condition-change notifications and by the plugin-start handler; the
		/// availability check reads it.
		/// </summary>
		private PluginCondition _serviceState;

		internal static TService Create<TService>(IAgent agent) where TService : IFrameworkPlugin
		{
			// DispatchProxy.Create returns an object that derives from RemotePluginProxy and
			// implements TService, so the cast reaches this instance's fields.
			var proxy = Create<TService, RemotePluginProxy >();
			var me = (RemotePluginProxy)(object)proxy;
			// a service that starts later is found when the plugin manager reports it started; one that is
			// already there is found below, with its condition watched the same way
			agent.PluginManager.PluginsStarted += me.PluginManager_PluginsStarted;

			me._pluginType = typeof(TService);
			me._agent = agent;
			// If the plugin is not there yet, ValidateAsync waits for PluginsStarted to set
			// _service.
			me._service = agent.PluginManager.FindPluginByType<TService>(PluginResolution.RequiresPlugin);
			if( me._service is IFrameworkPluginConditionNotification p )
			{
				p.PluginConditionChangeHandler += me.Condition_PluginConditionChangeHandler;
				// Calls the handler directly to seed _serviceState instead of waiting for the
				// first change notification.
				me.Condition_PluginConditionChangeHandler( p, EventArgs.Empty );
			}
			return proxy;
		}

		protected override object Invoke( MethodInfo targetMethod, object[] args )
		{
			// Uses the last CancellationToken among the arguments. When args is null or holds no
			// token, this yields CancellationToken.None.
			var ct = args?.OfType<CancellationToken>().LastOrDefault() ?? CancellationToken.None;
			// Blocks the calling thread even when the target method is async, so all waiting
			// finishes before the target's Task is created.
			ValidateAsync(ct).ConfigureAwait(false).GetAwaiter().GetResult();

			try
			{
				return targetMethod.Invoke( _service, args );
			}
			catch( TargetInvocationException ex )
			{
				// Unwraps the reflection wrapper so callers see the target's own exception type.
				throw ex.InnerException ?? ex;
			}
		}

		private async Task ValidateAsync( CancellationToken ct )
		{
			var initialized = await WaitForConditionAsync( InitializationTimeout, () => _service != null, ct )
				.ConfigureAwait( false );

			if( !initialized )
			{
				throw new InvalidOperationException( "Service not initialized." );
			}

			var available = await WaitForConditionAsync(
					AvailabilityTimeout,
					() => _serviceState is PluginRunningCondition,
					ct )
				.ConfigureAwait( false );

			if( !available )
			{
				throw new InvalidOperationException( "Service not available." );
			}
		}

		private async Task<bool> WaitForConditionAsync(
			TimeSpan timeout,
			Func<bool> condition,
			CancellationToken ct )
		{
			// Returning at once here avoids creating a linked token source when the condition
			// already holds.
			if( condition.Invoke() )
			{
				return true;
			}

			using( var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource( ct ) )
			{
				// With a 10-second timeout and the 200 ms delay, the condition is polled about 50
				// times. Cancellation by the caller's token is also caught below and returns
				// false, so ValidateAsync reports it as InvalidOperationException.
				timeoutCts.CancelAfter( timeout );

				try
				{
					while( true )
					{
						timeoutCts.Token.ThrowIfCancellationRequested();

						if( condition.Invoke() )
						{
							return true;
						}

						// Sleep
						await Task.Delay( 200, timeoutCts.Token ).ConfigureAwait( false );
					}
				}
				catch( OperationCanceledException )
				{
					return false;
				}
			}
		}





		/// <summary>
		/// Ignores null or empty notifications and any batch that has no plugin assignable to the
		/// proxied interface.
		/// </summary>
		private async void PluginManager_PluginsStarted( object sender, PluginsStartedEventArgs e )
		{
			if( e == null || e.ChangedPlugins == null )
			{
				return;
			}

			if( !e.ChangedPlugins.Any() )
			{
				return;	// nothing to do...fast return
			}
			
			// ReSharper disable once PossibleMultipleEnumeration
			if( !e.ChangedPlugins.Any( plugin => _pluginType.IsAssignableFrom( plugin.GetType() ) ) )
			{
				return;
			}

			// Looks the plugin up again by type instead of using the matched instance from the
			// event.
			_service = _agent.PluginManager.FindPluginByType( _pluginType, PluginResolution.RequiresPlugin );

			if( _service is IFrameworkPluginConditionNotification p )
			{
				// subscribe to notifications
				p.PluginConditionChangeHandler -= Condition_PluginConditionChangeHandler;
				// Removing the handler before adding it keeps exactly one subscription if this
				// runs again for the same plugin.
				p.PluginConditionChangeHandler += Condition_PluginConditionChangeHandler;
				// and do an initial query for state because we might have missed notifications as the
				// service was coming online.
				_serviceState = await p.CurrentConditionAsync().ConfigureAwait( false );
			}

		}
		private async void Condition_PluginConditionChangeHandler( object sender, EventArgs e )
		{
			if( _service is IFrameworkPluginConditionNotification p )
			{
				// Every change re-queries the current condition and ignores the event arguments.
				_serviceState = await p.CurrentConditionAsync().ConfigureAwait( false );
			}
		}
	}
}
