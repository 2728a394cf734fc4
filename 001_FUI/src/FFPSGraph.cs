/*
 * Draws a live frame-time graph: each Update measures real time since the previous frame, stores
 * it in a 100-entry circular buffer and rebuilds a line node with one point and one color per
 * stored sample. Enable creates the single persistent instance on first use, and only after app
 * init. That instance's Init builds the line node that Update and PageDebugInit depend on.
 * PageDebugInit attaches the line to the debug page while the graph is active and detaches it
 * otherwise.
 */
using UnityEngine;

public class FFPSGraph:MonoBehaviour {
    private const int cFrameHistory=100;
    private const float cMaxFrameTime=0.2f; // 200ms = 5 FPS
    private const float cTargetFrameTime=18 * 0.001f; // 18ms = 55 FPS
    private const float cWarningFrameTime=34 * 0.001f; // 34ms = 30 FPS
    private const float cLineWidth=2.0f;
    private const float cWidth=400.0f;
    private const float cHeight=400.0f;
    
    protected static FFPSGraph msFPSGraph;
    public static FFPSGraph Instance {
        get {
            return msFPSGraph;
        }
    }

    public static void Enable(bool enable) {
        if(!FApp.InitComplete) {
            return;
        }

        if(enable&&msFPSGraph==null) {
            var go=new GameObject("zzzzzzFPSGraph");
            // Kept across scene loads so the graph and its frame history survive them.
            DontDestroyOnLoad(go);
            go.layer=FPhysicsLayers.UIIndex;
            msFPSGraph=go.AddComponent<FFPSGraph>();
            msFPSGraph.Init();
        }

        if(msFPSGraph!=null) {
            msFPSGraph.gameObject.SetActive(enable);
            if(FApp.HUD!=null) {
                PageDebugInit(FApp.HUD.PageDebug);
            }
        }
    }

    public static void PageDebugInit(FPageDebug page) {
        if(page!=null && Instance!=null && Instance.Graph!=null) {
            Instance.Graph.x=-Futile.Screen.HalfWidth;
            Instance.Graph.y=-Futile.Screen.HalfHeight;
            if(msFPSGraph.gameObject.activeSelf) {
                Instance.Graph.SetParent(page, false);
            } else {
                Instance.Graph.Unparent();
            }
        }
    }
    
    protected CircularBuffer<float> mFrameTimes=new CircularBuffer<float>(cFrameHistory, true);
    protected float mLastTime;
    
    private FLineNode mGraph;
    public FLineNode Graph {
        get {
            return mGraph;
        }
    }
    
    private void Init() {
        mGraph=new FLineNode(cLineWidth);
        mLastTime=Time.realtimeSinceStartup;
    }
    
    private void Update() {
        // Unscaled real time is used; after the object is reactivated, the first sample spans the
        // whole inactive period.
        float deltaTime=Time.realtimeSinceStartup-mLastTime;
        mLastTime=Time.realtimeSinceStartup;
        
        float frameTime=deltaTime;
        mFrameTimes.Put(frameTime);
        
        if(mGraph==null) {
            return;
        }
        
        float maxTime=0;
        mGraph.Points.Clear();
        mGraph.Colors.Clear();
        int i=0;
        foreach(var time2 in mFrameTimes) {
            if(time2>maxTime) {
                maxTime=time2;
            }
            float _time=Mathf.Min(cMaxFrameTime, time2);
            // X steps 4 units per sample, so 100 samples span 0 to 396; Y maps 0.2 s to 400, so an
            // 18 ms frame sits at 36 and longer frames clip at 400.
            mGraph.Points.Add(new Vector2(i*cLineWidth*2, _time*(cHeight/(cMaxFrameTime))));
            // Strict thresholds: over 34 ms is red, over 18 ms is yellow (blue in color-blind
            // mode), otherwise green (white).
            if(time2>cWarningFrameTime) {
                mGraph.Colors.Add(Color.red);
                } else if(time2>cTargetFrameTime) {
                    if(FConfig.ColorBlindFPSGraph) {
                        mGraph.Colors.Add(Color.blue);
                        } else {
                        mGraph.Colors.Add(Color.yellow);
                        }
                    } else {
                        if(FConfig.ColorBlindFPSGraph) {
                            mGraph.Colors.Add(Color.white);
                            } else {
                            mGraph.Colors.Add(Color.green);
                            }
                        }
    
            i++;
            }
        mGraph.Invalidate();
        }
    }
