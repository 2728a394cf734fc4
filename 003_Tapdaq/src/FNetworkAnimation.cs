/*
 * Clip times and weights of a legacy Animation component are copied from the server to clients
 * over UNET. On server start, the clip names are captured in a fixed order. Each FixedUpdate marks
 * the object dirty so that OnSerialize sends a network timestamp and, for each clip, its looped
 * normalized time and weight; the initial state also carries the name list. Clients build one
 * FNetworkHistoryAnimation per name, stop the clips advancing on their own, and in Update set each
 * clip's time and weight from the interpolated history.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

/// <summary>
/// A component to synchronize the animations of networked objects.
/// </summary>
[AddComponentMenu( "Network/FNetworkAnimator" )]
[DisallowMultipleComponent]
public class FNetworkAnimation : NetworkBehaviour
{
                [SerializeField]
                protected Animation mAnimation;

                /// <summary>
                /// One entry per server clip index. A slot is null where the server's clip name has
                /// no local clip.
                /// </summary>
                protected FNetworkHistoryAnimation[] mAnimationHistory;

                /// <summary>
                /// Defines the wire order; the client maps each index back to a name taken from the
                /// initial message.
                /// </summary>
                protected string[] mServerAnimationNameOrder;

                // How often (in seconds) to send updates of variable(s) changed by the server to clients.
                [SerializeField]
                protected float mSendInterval = 0.100f;

                void OnValidate() {
                                // A negative interval is clamped to 0, which disables both the
                                // server's dirty marking and the client's playback.
                                if( mSendInterval < 0 ) {
                                                mSendInterval = 0;
                                }
                }

                void Awake() {
                                mAnimation = GetComponent<Animation>();
                                // Without an Animation on the same object the component removes
                                // itself at once. The serialized field is always overwritten here.
                                if( mAnimation == null ) {
                                                DestroyImmediate( this );
                                }
                }

                void Start() {
                }

                public override void OnStartServer() {
                                // Sized by GetClipCount and filled in the order the Animation
                                // enumerates its AnimationStates.
                                mServerAnimationNameOrder = new string[mAnimation.GetClipCount()];

                                int i = 0;
                                foreach( AnimationState s in mAnimation ) {
                                                mServerAnimationNameOrder[i] = s.name;
                                                ++i;
                                }
                }

                public override void OnStartClient() {
                }

                public override bool OnSerialize( NetworkWriter writer, bool initialState ) {
                                // Sent with every update so receivers can ask the transport how
                                // old each sample is.
                                writer.Write( NetworkTransport.GetNetworkTimestamp() );

                                if( initialState ) {
                                                writer.Write( mServerAnimationNameOrder.Length );
                                                for( int i = 0; i < mServerAnimationNameOrder.Length; ++i ) {
                                                                writer.Write( mServerAnimationNameOrder[i] );
                                                }
                                }

                                for( int i = 0; i < mServerAnimationNameOrder.Length; ++i ) {
                                                AnimationState a = mAnimation[mServerAnimationNameOrder[i]];
                                                // Keeps only the fractional part so a looping clip
                                                // sends its position within one loop: 2.25 becomes
                                                // 0.25.
                                                float normalizedTime = a.normalizedTime % 1.0f;

                                                writer.Write( normalizedTime );
                                                writer.Write( a.weight );
                                }
                                // Always reports a change, so every serialize pass is sent.
                                return true;
                }

                public override void OnDeserialize( NetworkReader reader, bool initialState ) {
                                // On a host the server object is already animated locally, so its
                                // own updates are ignored.
                                if( isServer && NetworkServer.localClientActive ) {
                                                return;
                                }

                                int timestamp = reader.ReadInt32();

                                // If we're a client and not the server, setup the animation history.
                                if( NetworkClient.active && !NetworkServer.active && initialState ) {
                                                int count = reader.ReadInt32();
                                                // A count outside 0 to the local clip count leaves
                                                // an empty history and stops reading. Later updates
                                                // then have no clips to read or apply.
                                                if( count < 0 || count > mAnimation.GetClipCount() ) {
                                                                mAnimationHistory = new FNetworkHistoryAnimation[0];
                                                                return;
                                                }
                                                mAnimationHistory = new FNetworkHistoryAnimation[count];
                                                for( int i = 0; i < count; ++i ) {
                                                                string name = reader.ReadString();
                                                                AnimationState a = mAnimation[name];
                                                                // An unknown name leaves a null slot, and the loop
                                                                // keeps reading so later names stay aligned.
                                                                if( a == null ) {
                                                                                continue;
                                                                }

                                                                mAnimationHistory[i] = new FNetworkHistoryAnimation( name, a.length );

                                                                // Speed 0 stops the clip advancing by itself;
                                                                // UpdateClient sets its time directly.
                                                                a.speed = 0;
                                                }
                                }

                                if( !initialState ) {
                                }

                                for( int i = 0; i < mAnimationHistory.Length; ++i ) {
                                                FAnimationHistoryEntry timestampToBuffer;
                                                timestampToBuffer = new FAnimationHistoryEntry();
                                                // Both floats are read before the null check so the
                                                // reader stays aligned past skipped clips.
                                                timestampToBuffer.Time = reader.ReadSingle();
                                                timestampToBuffer.Weight = reader.ReadSingle();

                                                // Add the serialized data to animation history.
                                                if( mAnimationHistory[i] == null ) {
                                                                continue;
                                                }
                                                // Every clip's sample in one message is stored under
                                                // that message's single timestamp.
                                                mAnimationHistory[i].Add( timestamp, timestampToBuffer );
                                }
                }

                void FixedUpdate() {
                                if( isServer ) {
                                                FixedUpdateServer();
                                }
                }

                void FixedUpdateServer() {
                                // Nothing to do while a dirty bit from the previous mark is still
                                // pending.
                                if( syncVarDirtyBits != 0 ) {
                                                return;
                                }
                                if( !NetworkServer.active ) {
                                                return;
                                }
                                if( !isServer ) {
                                                return;
                                }
                                if( GetNetworkSendInterval() == 0 ) {
                                                return;
                                }
                                // Any dirty bit makes UNET serialize this behaviour at its next
                                // send. OnSerialize does not look at which bit was set.
                                SetDirtyBit( 1 );
                }

                public void Update() {
                                if( isClient ) {
                                                UpdateClient();
                                }
                }

                protected void UpdateClient() {
                                if( !NetworkServer.active && !NetworkClient.active ) {
                                                return;
                                }
                                if( !isServer && !isClient ) {
                                                return;
                                }
                                if( GetNetworkSendInterval() == 0 ) {
                                                return;
                                }

                                // Objects this client has authority over are not driven from the
                                // history.
                                if( hasAuthority ) {
                                                return;
                                }

                                for( int i = 0; i < mAnimationHistory.Length; ++i ) {
                                                if( mAnimationHistory[i] == null ) {
                                                                continue;
                                                }
                                                AnimationState animState = mAnimation[ mAnimationHistory[i].Name ];
                                                // The state's current time and weight are the
                                                // fallback when a clip's history is empty.
                                                FAnimationHistoryEntry t = mAnimationHistory[i].GetInterpolatedValue(
                                                                new FAnimationHistoryEntry( animState.time, animState.weight ) );

                                                animState.weight = t.Weight;
                                                animState.normalizedTime = t.Time;

                                                // A zero-weight clip is disabled, and any positive
                                                // weight re-enables it.
                                                if( animState.weight > 0 ) {
                                                                animState.enabled = true;
                                                }
                                                else {
                                                                animState.enabled = false;
                                                }
                                }
                }

                public override int GetNetworkChannel() {
                                // Updates go out on channel index 1 of the network configuration.
                                return 1;
                }

                public override float GetNetworkSendInterval() {
                                return mSendInterval;
                }

                void UNetVersion() {
                }
}
