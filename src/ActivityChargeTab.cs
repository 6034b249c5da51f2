/*
 * Shows the type-18 recharge-bonus activity: a cached background image, a description and date
 * range from the activity record, and a particle effect replayed at random intervals. OnEnable
 * loads the image. Refresh fills the text, starts the particle loop and listens for views coming
 * to front, and OnHide undoes all three. The play button swaps this popup for the shop's charge
 * tab.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ActivityChargeTab : TabSubviewBase
{
    public UITexture big_icon;
    
    public UIButton btn_play;
    
    public UILabel lab_desc;
    public UILabel lab_date;
    
    public ParticleVector particle;

    void Awake()
    {
        EventDelegate.Add(btn_play.onClick, OnClickPlay);
    }
    
    
    void OnEnable()
    {
        string res_path = "activity_charge_bg.png";
		if (ResourceCacheManager.Instance.IsCached(res_path))
        {
            OnResourceLoaded(true, res_path);
        }
        else
        {
            // Uncached textures load asynchronously and arrive through OnResourceLoaded, and a
            // failed load leaves a black texture.
            ResourceCacheManager.Instance.CacheResAsync(res_path, 1, OnResourceLoaded);
        }
    }
    
    public override void Refresh()
    {
        ActivityInfo activity = Grid.GetActivityByType (18);
        // value1 is a JSON object of floats, where times is rounded up and ratio is shown as a
        // percent. For example, times 2.5 and ratio 0.15 display as 3 and "15%".
        var dic = DataParser.DeserializeObject<Dictionary<string, float>>(activity.value1);
        int times = Mathf.CeilToInt(dic["times"]);
        float ratio = dic["ratio"];
        
        lab_desc.text = Localization.Format("activity-charge-desc", times, string.Format("{0}%", ratio * 100));
        lab_date.text = Localization.Format("activity-date",
            DataParser.ParseDateTime(activity.begin).ToShortDateString(),
            DataParser.ParseDateTime(activity.end).ToShortDateString()
            );
        
        
        particle.gameObject.SetActive(true);
        particle.Play();
        StartCoroutine(playChargeParticle());
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VIEW_BRING_TO_FRONT, OnNotification);
    }

    void OnClickPlay()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        
        MyPage.RootPopDown(string.Empty);
        ShopTabPage shopPop = MyPage.RootPopUp("ShopWin").GetComponent<ShopTabPage>();
        shopPop.SetCurTab(ShopTabPage.TabID.CHARGE);
    }
    
	public void OnResourceLoaded(bool success, string path)
    {
        if (!success)
        {
            big_icon.mainTexture = Texture2D.blackTexture;
            return;
        }
        
        Texture2D tex = ResourceCacheManager.Instance.Load(path);

        big_icon.mainTexture = tex;
    }
    
    public override void OnHide()
    {
        big_icon.mainTexture = Texture2D.blackTexture;
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.VIEW_BRING_TO_FRONT, OnNotification);
        // Stopping coroutines here is what ends the endless playChargeParticle loop.
        StopAllCoroutines();
    }
    
    IEnumerator playChargeParticle()
    {
        while(true)
        {
            var waitTime = Random.Range(2.0f, 5.0f);
            
            yield return new WaitForSeconds(waitTime);
            
            // Every 2 to 5 seconds, the first three particle systems restart.
            for(int i = 0; i < 3; i++)
            {
                ParticleSystem sys = particle.particles[i];
                sys.Stop();
                sys.Play();
            }
        }
    }
    
    void OnNotification(Notification no)
    {
        if (no.id == NotificationID.VIEW_BRING_TO_FRONT)
        {
            // Particles show only while ActivityWin is the front view and are hidden behind any
            // other view.
            string view = no.GetInfo(0) as string;
            if (view.Equals("ActivityWin"))
            {
                particle.gameObject.SetActive(true);
            }
            else
            {
                particle.gameObject.SetActive(false);
            }
        }
    }
    
}
