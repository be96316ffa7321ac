using UnityEngine;

public class EffectAutoDestroy : MonoBehaviour
{

    ParticleSystem ps;
    // Use this for initialization
    void Start()
    {
        ps = GetComponent<ParticleSystem>();
    }

    // Update is called once per frame
    void Update()
    {
        //------------處理遊戲暫停，依然執行Particle循環播放-------------//
        if (Time.timeScale == 0)
        {
            // While timeScale is 0, advance the particles by unscaled frame time so effects keep
            // animating during a game pause.
            ps.Simulate(Time.unscaledDeltaTime, true, false);
        }
        if (ps.isPaused)
        {
            ps.Play();
        }

    }

}
