/*
 * One player choice read from JSON: its text and the block it leads to. next() plays the click,
 * hides the choice panel, may show a one-time rating prompt and advances the day. It then
 * schedules a command that echoes the choice into the message list and shows the next block, or,
 * when that block does not exist, a lost notice followed by replay and checkpoint buttons.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Trigger {
    public int next_block;
    public  string text;

    private int block_id;
    public Trigger(Json data, int blockId) {
        // int.Parse throws if "next" is not an integer string.
        next_block = int.Parse(data["next"].str);
        text = data["text"].str;
        block_id = blockId;

    }

    public void next() {
        Singleton<CoreGameController>.Instance.ui_audiosource.playButtonClick();
        Singleton<CoreGameController>.Instance.view.triggersPanel.SetActive(false);

        // rate_flag is added the first time a choice on a checkpoint block is taken, so the prompt
        // appears once per progress record.
        if (!Singleton<CoreGameController>.Instance.progress.HasField("rate_flag")) {
            LogickBlock checkCp = Singleton<CoreGameController>.Instance.current_quest.findBlock(block_id);
            if (checkCp.is_checkpoint){

                Singleton<CoreGameController>.Instance.progress.AddField("rate_flag", true);
                // Of the two callbacks, the first leads to a panel whose button opens a store
                // page, the second to one whose button starts a support email through
                // CoreGameController.sendEmail.
                Singleton<CoreGameController>.Instance.view.openAlertPanel(Singleton<CoreGameController>.Instance.texts["rate_good_game"].str, delegate (){
                    
                    Singleton<CoreGameController>.Instance.view.openAlertPanel2(Singleton<CoreGameController>.Instance.texts["rate_rate_me_body"].str,Singleton<CoreGameController>.Instance.texts["rate_rate_me_ok_btn"].str, delegate (){
                        Application.OpenURL("https://play.google.com/store/apps/details?id=com.teldelix.hotelsilence");

                    },true );

                }, delegate(){
                    Singleton<CoreGameController>.Instance.view.openAlertPanel2(Singleton<CoreGameController>.Instance.texts["rate_share_body"].str,Singleton<CoreGameController>.Instance.texts["rate_share_ok_btn"].str, delegate (){
                        CoreGameController.sendEmail("support@studio.example", "Support","");
                    },true );
                },false);
            }
        }    

        // Passes the current server time and how long ago it was by the local clock.
        Singleton<CoreGameController>.Instance.newDayProcess(Singleton<CoreGameController>.Instance.currentServerTime, DateTime.Now.Subtract(Singleton<CoreGameController>.Instance.currentServerTime));


        // The rest runs as a command timed half a second past currentServerTime.
        Singleton<CoreGameController>.Instance.addCommand(Singleton<CoreGameController>.Instance.currentServerTime.AddSeconds(0.5f), delegate() {

            Singleton<CoreGameController>.Instance.view.createCell(TextBox.buildData(Singleton<CoreGameController>.Instance.currentServerTime, DateTime.Now.Subtract(Singleton<CoreGameController>.Instance.currentServerTime), text, false, -1, false), true, true);

            if (Singleton<CoreGameController>.Instance.current_quest.existBlock(next_block)) {
                Singleton<CoreGameController>.Instance.current_quest.showBlock(next_block);

            } else {

                // Missing next block: after 0.1 s a lost notice is added, after another 0.1 s
                // queued commands are removed and paused, background messages cleared, and the
                // choice panel reopened with a replay and a checkpoint button.
                List<IAction> actions = new List<IAction>{
                    DelayTime.create(0.1f),
                    CallFunction.create(delegate(GameObject obj) {
						
						Singleton<CoreGameController>.Instance.view.createCell(SystemBox.buildLOSTData(Singleton<CoreGameController>.Instance.currentServerTime, 0), true, true);


					}),
                    DelayTime.create(0.1f),
                    CallFunction.create(delegate(GameObject obj) {
                        Singleton<CoreGameController>.Instance.removeAllCommands();
                        Singleton<CoreGameController>.Instance.pauseCommands();
                        Singleton<CoreGameController>.Instance.clearBackgrounMsgs();
                        Singleton<CoreGameController>.Instance.view.triggersPanel.SetActive(true);
                        Singleton<CoreGameController>.Instance.view.createTriggerButton(Singleton<CoreGameController>.Instance.texts["replay_msg"].str, delegate() {
                        
                            Singleton<CoreGameController>.Instance.ui_audiosource.playButtonClick();

                            Singleton<CoreGameController>.Instance.view.splashScreen.gameObject.SetActive(true);

                            // Replay shows the splash for 2 s, hides it and restarts the quest
                            // from its start.
                            List<IAction> _actions = new List<IAction>{
                                DelayTime.create(2.0f),
                                CallFunction.create(delegate(GameObject obj2) {
                                
                                    Singleton<CoreGameController>.Instance.view.splashScreen.gameObject.SetActive(false);

                                    Singleton<CoreGameController>.Instance.current_quest.start();


                                })
                            };
                            actionManager.runAction(Singleton<CoreGameController>.Instance.gameObject, Sequence.create(_actions));

                        }, true);

                        // This button resumes through continueFromLastCheckpoint.
                        Singleton<CoreGameController>.Instance.view.createTriggerButton(Singleton<CoreGameController>.Instance.texts["checkpoint_msg"].str, Singleton<CoreGameController>.Instance.current_quest.continueFromLastCheckpoint, true);

                    })
                };        
               
                actionManager.runAction(Singleton<CoreGameController>.Instance.gameObject, Sequence.create(actions));
            }
            
        });



    }
}
