using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Geometry;

namespace App.Input
{
    /// <summary>
    /// The timed actions of a <see cref="Toggle"/>: a scheduler on one of the scene's channels, acting on an animator.
    /// </summary>
    internal sealed class ValueStore : ActionScheduler<UniqueId2<ValueStore>, UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node>
    {
        public ValueStore(SchedulerBucket<UniqueId2<ValueStore>, UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node> channel, Node target)
            : base(UniqueId2<ValueStore>.Next(), channel, target, null)
        {
        }
    }

    /// <summary>
    /// The channels of a scene: one scheduler bucket per layer, run with the scene's tick in the update phase of every tick.
    /// </summary>
    internal static class SceneChannels
    {
        private static readonly ConditionalWeakTable<ActorScene, Dictionary<ActorScene.Layer, SchedulerBucket<UniqueId2<ValueStore>, UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node>>> channels =
            new ConditionalWeakTable<ActorScene, Dictionary<ActorScene.Layer, SchedulerBucket<UniqueId2<ValueStore>, UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node>>>();

        public static SchedulerBucket<UniqueId2<ValueStore>, UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node> GetChannel(this ActorScene scene, ActorScene.Layer kind)
        {
            lock (channels)
            {
                Dictionary<ActorScene.Layer, SchedulerBucket<UniqueId2<ValueStore>, UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node>> byKind = channels.GetOrCreateValue(scene);
                SchedulerBucket<UniqueId2<ValueStore>, UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node> channel;
                if (!byKind.TryGetValue(kind, out channel))
                {
                    channel = new SchedulerBucket<UniqueId2<ValueStore>, UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node>();
                    byKind.Add(kind, channel);
                    Node driver = new Node(scene.Body);
                    driver.AddMovedHandler(delegate(Node node) { channel.RunDue(scene.CurrentTick); });
                }

                return channel;
            }
        }
    }
}
