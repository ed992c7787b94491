/*
 * Drives the title screen and role selection, then hands control to ViewStock. Start resets which
 * panels are visible, initialises Music through the ViewStock's music field, shows a random quote
 * and wires two buttons. One button wipes saved data and the other resumes when a "SaveGame" value
 * exists. EnterGame either jumps straight into the game or shows the role picker. In the role
 * picker, the parent of a shared Selection marker decides the Job and head icon passed to
 * ViewStock.StartGame.
 */
using UnityEngine;
using UnityEngine.UI;

public class StartGame : MonoBehaviour {

    private void Start() {
        transform.Find("Start").gameObject.SetActive(true);
        transform.Find("SelectRole").gameObject.SetActive(false);
        transform.Find("Stock").gameObject.SetActive(false);
        transform.Find("Box").gameObject.SetActive(false);
        transform.Find("BG").gameObject.SetActive(false);
        transform.Find("Stock/Tip").gameObject.SetActive(true);

        var vs = transform.Find("Stock").GetComponent<ViewStock>();

        vs.music = GetComponent<Music>();
        // Init has to come before Play, because Play reads the clip dictionary and the sources
        // that Init fills.
        vs.music.Init();
        vs.music.Play("开屏音乐-金钱", true);

        var list = new System.Collections.Generic.List<string> {
            "当你在凝视深渊的时候，深渊也正在凝视你。","其实人跟树是一样的，越是向往高处的阳光，它的根就越要伸向黑暗的地底。",
            "由于爱所做出的事，总发生在善恶的彼岸。","谁终将声震人间，必长久深自缄默；谁终将点燃闪电，必长久如云漂泊。",
            "那些没有消灭你的东西，会使你变得更强壮。", "你遭受了痛苦，你也不要向人诉说，以求同情，因为一个有独特性的人，连他的痛苦都是独特的，深刻的，不易被人了解。"
        };
        // The integer Random.Range excludes its upper bound, so the index is 0 to Count-1.
        vs.UseText(transform.Find("Start/Text").GetComponent<Text>(), list[Random.Range(0,list.Count)]);
        transform.Find("Start/Re").GetComponent<Button>().onClick.AddListener(()=> {
            // Removes every PlayerPrefs key, including "SaveGame", then always goes through role
            // selection.
            PlayerPrefs.DeleteAll();
            EnterGame(vs,false);
        });
        transform.Find("Start/Button").GetComponent<Button>().onClick.AddListener(() => {
            var savedata = PlayerPrefs.GetString("SaveGame");
            var save = true;
            // GetString returns an empty string when the key is absent, which counts as no save.
            if(string.IsNullOrEmpty(savedata)) {
                save = false;
            }
            EnterGame(vs, save);
        });
    }

    private void EnterGame(ViewStock vs,bool save) {
        if(save) {
            transform.Find("SelectRole").gameObject.SetActive(false);
            transform.Find("BG").gameObject.SetActive(true);
            transform.Find("Box").gameObject.SetActive(true);
            transform.Find("Stock").gameObject.SetActive(true);
            // With a save, the game starts at once as Job.Director and the role picker is never
            // shown.
            vs.StartGame(Job.Director);
        }
        

        vs.music.Play("UI操作按键音", false);
        transform.Find("Start").gameObject.SetActive(false);
        // The role panel is visible only when starting fresh.
        transform.Find("SelectRole").gameObject.SetActive(!save);
        // The marker begins under Role2, so confirming without clicking a role selects
        // Job.Director.
        var selectionObj = transform.Find("SelectRole/Role2/Selection");
        transform.Find("SelectRole/Role1").GetComponent<Button>().onClick.AddListener(() => {
            vs.music.Play("UI操作按键音", false);
            // Moving the marker under the clicked role is what records the choice. Zero local
            // position centres it, and being the first sibling draws it behind the role's other
            // children.
            selectionObj.parent = transform.Find("SelectRole/Role1");
            selectionObj.localPosition = Vector2.zero;
            selectionObj.SetAsFirstSibling();
        });

        transform.Find("SelectRole/Role2").GetComponent<Button>().onClick.AddListener(() => {
            vs.music.Play("UI操作按键音", false);
            selectionObj.parent = transform.Find("SelectRole/Role2");
            selectionObj.localPosition = Vector2.zero;
            selectionObj.SetAsFirstSibling();
        });

        transform.Find("SelectRole/Role3").GetComponent<Button>().onClick.AddListener(() => {
            vs.music.Play("UI操作按键音", false);
            selectionObj.parent = transform.Find("SelectRole/Role3");
            selectionObj.localPosition = Vector2.zero;
            selectionObj.SetAsFirstSibling();
        });

        transform.Find("SelectRole/StartGame").GetComponent<Button>().onClick.AddListener(() => {
            vs.music.Play("UI操作按键音", false);
            transform.Find("SelectRole").gameObject.SetActive(false);
            transform.Find("BG").gameObject.SetActive(true);
            transform.Find("Box").gameObject.SetActive(true);
            transform.Find("Stock").gameObject.SetActive(true);
            Player p = new Player();
            // Maps the marker's parent name to a job and head sprite; for example, Role3 gives
            // Job.Manager and the Role3 icon. Job.Graduate remains only if no name matches.
            var parentname = selectionObj.parent.name;
            Job job = Job.Graduate;
            transform.Find("Stock/RolePanel/AddressImage").GetComponent<Image>().sprite = Resources.Load<Sprite>("Config/Icon/Address1");
            if(parentname == "Role1") {
                job = Job.Graduate;
                transform.Find("Stock/RolePanel/BG/RoleHead").GetComponent<Image>().sprite = Resources.Load<Sprite>("Config/Icon/Role1");
            } else if(parentname == "Role2") {
                job = Job.Director;
                transform.Find("Stock/RolePanel/BG/RoleHead").GetComponent<Image>().sprite = Resources.Load<Sprite>("Config/Icon/Role2");
            } else if (parentname == "Role3") {
                job = Job.Manager;
                transform.Find("Stock/RolePanel/BG/RoleHead").GetComponent<Image>().sprite = Resources.Load<Sprite>("Config/Icon/Role3");
            }
            vs.StartGame(job);
        });
    }
}
