/*
 * Keeps a keyed set of on-screen text messages, steps their timing every frame, and at
 * construction fills the shared help-tip tables in Globals. A message is spawned under a reference
 * name, which is the dictionary key for every later call. Most lookups index the dictionary
 * directly, so an unknown name throws. Update counts each message's delay down, then its lifespan,
 * and removes the message once lifespan falls below zero. It also blinks the message keyed "wave";
 * Draw then renders every visible message.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Linq;

namespace SpaceFighter4.Managers
{
    public class MessageManager
    {
        private SpriteFont mFont;
        private SpriteFont mTitleFont;
        /// <summary>
        /// Fields are set on default(Message), so Message is a value type: every change below
        /// copies the entry, edits the copy and stores it back, and an edit without the store-back
        /// is lost.
        /// </summary>
        protected Dictionary<string, Message> mMessages = new Dictionary<string, Message>();

        public MessageManager()
        {
            mFont = Globals.mContentManager.Load<SpriteFont>("SpriteFonts\\OptionsFont");
            mTitleFont = Globals.mContentManager.Load<SpriteFont>("SpriteFonts\\RoundFont");

            // Replaces the shared tip tables and tip state, so constructing another MessageManager
            // discards tips added earlier.
            Globals.mTipDictionary = new Dictionary<string, string>();
            Globals.mTipIMGDictionary = new Dictionary<string, Texture2D>();
            Globals.tipKey = "";
            Globals.tipPause = false;
            Globals.tipsDisabled = false;

            AddHelpTip("Maneuvers", "Maneuvers like the barrel roll (LB/RB)\n     can help you dodge enemy attacks.", "maneuvers");
            AddHelpTip("Targeting", " Press the left stick to target the nearest ship.\nPress up and down on the D-Pad to cycle targets.", "targeting");
            AddHelpTip("Target Lock", "Your crosshairs will lock on to a targeted\n          enemy when close to the reticle.", "target lock");
            AddHelpTip("Shield Pod", "Restores health and makes you\n     temporarily invulnerable.", "shield");
            AddHelpTip("Weapon Pod", "Locks on to and tracks your current target.\n", "weapon");
            AddHelpTip("Engine Pod", "Gives you a temporary speed boost.\n", "engine");
            AddHelpTip("Tactical Pod", "D-Pad left and right cycles through tactical pods.\n   They share a common pool of slots on your ship.", "tactical");
            AddHelpTip("Nuke Pod", "Damages enemies within range of the explosion.\n You must be locked on to your target to fire.", "big bomb pod");
            AddHelpTip("Gravity Pod", "        Pulls enemiy ships into a black hole.\nYou must be locked on to your target to fire.", "gravity pod");
            AddHelpTip("Immobilize Pod", "Temporarily disables enemies near your target.\n You must be locked on to your target to fire.", "slow pod");
            AddHelpTip("Pods Full", " You have maxed out on pods of a certain type.\nYou must use them before you can collect more.", "fullpods");
            AddHelpTip("Capital Ship", "You cannot fight a capital ship until you\n   have destroyed its fighter squadrons.", "capital ship");
            AddHelpTip("Capital Ship 1", "       This ship is heavily armored.\nYour lasers won't do much damage.", "capital ship 1");
            AddHelpTip("Capital Ship 2", "If only you could catch up...\n", "capital ship 2");
            AddHelpTip("Capital Ship 3", "Your weapons aren't strong enough.\n       Maybe you could borrow his.", "capital ship 3");
            AddHelpTip("Turret", "Turrets will shoot down pods fired at their ship.\n", "turret");            

        }

        /// <summary>
        /// Each table keeps the first value stored for a key, so a repeated key neither throws nor
        /// replaces anything; the image is loaded from the HelpTips content folder.
        /// </summary>
        public void AddHelpTip(string tipKey, string tip, string image)
        {
            if (!Globals.mTipDictionary.ContainsKey(tipKey))
            {
                Globals.mTipDictionary.Add(tipKey, tip);
            }
            if (!Globals.mTipIMGDictionary.ContainsKey(tipKey))
            {
                Globals.mTipIMGDictionary.Add(tipKey, Globals.mContentManager.Load<Texture2D>("HelpTips\\" + image));
            }
        }
        /// <summary>
        /// delay and lifespan stay zero and infinite stays false, so the first Update with nonzero
        /// elapsed time takes lifespan below zero and removes the message. Add throws
        /// ArgumentException if refName is already in use.
        /// </summary>
        public string SpawnNewMessageBasic(Vector2 pos, string message, string refName)
        {
            Message newString = default(Message);
            newString.mPos = pos;//position of the text
            // Half the measured size as origin centres the text on mPos; a 200x30 string at
            // (640,360) spans x 540 to 740.
            newString.mOrigin = mFont.MeasureString(message) * 0.5f;
            newString.mMessage = message;//the message, a whole line!
            newString.mColor = Color.White;
            newString.mScale = 1.0f;//as long as we're at one, then the size would not change!
            newString.mFont = mFont; // the defined above font!
            newString.drawBool = true;
            mMessages.Add(refName, newString);
            return refName;
        }
        /// <summary>
        /// Times are in milliseconds, as Update passes elapsed milliseconds; lifespan -1 marks the
        /// message infinite and delay -1 marks it as blinking. Delay 500 with lifespan 2000 stays
        /// hidden about 500 ms, then shows for about 2000 ms.
        /// </summary>
        public string SpawnNewMessageBasic(Vector2 pos, string message, Color color, string refName, int lifespan, int delay)
        {
            Message newString = default(Message);
            newString.mPos = pos;//position of the text
            
            newString.mOrigin = mFont.MeasureString(message) * 0.5f; 
            newString.mMessage = message;//the message, a whole line!
            newString.mColor = color;
            newString.mScale = 1.0f;//as long as we're at one, then the size would not change!
            newString.mFont = mFont; // the defined above font!
            newString.drawBool = delay <= 0 ? true : false;

            newString.delay = delay; //currently, the interaction between delay and lifespan is a bit odd - delay rings out before anything
            newString.lifespan = lifespan; //the lifespan before being removed
            newString.infinite = lifespan == -1 ? true : false; //will never disappear
            newString.blinks = delay == -1 ? true : false;
            mMessages.Add(refName, newString);
            return refName;
        }
        public string SpawnNewMessageTitle(Vector2 pos, string message, Color color, string refName, int lifespan, int delay)
        {
            Message newString = default(Message);
            newString.mPos = pos;//position of the text
            newString.mOrigin = mTitleFont.MeasureString(message) * 0.5f;
            newString.mMessage = message;//the message, a whole line!
            newString.mColor = color;
            newString.mScale = 1.0f;//as long as we're at one, then the size would not change!
            newString.mFont = mTitleFont;
            // Only a delay of exactly zero starts a title visible, so a blinking title (delay -1)
            // stays hidden unless it is the "wave" message toggled in UpdateTimer.
            newString.drawBool = delay == 0 ? true : false;
            newString.delay = delay; //currently, the interaction between delay and lifespan is a bit odd - delay rings out before anything
            newString.lifespan = lifespan; //the lifespan before being removed
            newString.infinite = lifespan == -1 ? true : false; //will never disappear
            newString.blinks = delay == -1 ? true : false;
            mMessages.Add(refName, newString);
            return refName;
        }

        /// <summary>
        /// Recentres with the message's own font, so a title keeps measuring with the title font;
        /// the result is always true.
        /// </summary>
        public bool UpdateMessageText(string refName, string message)
        {
            Message charSpriteData = mMessages[refName];

            charSpriteData.mMessage = message;
            charSpriteData.mOrigin = charSpriteData.mFont.MeasureString(message) * 0.5f;
            mMessages[refName] = charSpriteData;
            
            return true;
        }
        public bool RemoveMessage(string refName)
        {
            if (ContainsMessage(refName))
            {
                mMessages.Remove(refName);
                return true;
            }
            return false;
        }

        public bool ContainsMessage(string refName)
        {
            if (mMessages.ContainsKey(refName))
            {
                return true;
            }
            else
                return false;
        }

        public bool IsDrawn(string refName)
        {
            return mMessages[refName].drawBool;
        }
        public void FlipBool(string refName)
        {
            Message tmp = mMessages[refName];
            tmp.drawBool = !tmp.drawBool;
            mMessages[refName] = tmp;
        }
        /// <summary>
        /// Lifespan only drops once delay is at or below zero, including in the call that ends the
        /// delay. Example: delay 20 and amount 16 leaves delay 4; a second 16 gives delay -12,
        /// shows the message unless it blinks, and takes 16 off lifespan.
        /// </summary>
        public void DecrementLife(string refName, int amount)
        {
            Message tmp = mMessages[refName];
            if (tmp.delay > 0)
            {
                tmp.delay -= amount;
            }
            if (tmp.delay <= 0)
            {
                if (!tmp.drawBool && !tmp.blinks)
                {
                    tmp.drawBool = true;
                }
                if (!tmp.infinite)
                {
                    tmp.lifespan -= amount;
                }
            }
            mMessages[refName] = tmp;
        }
        /// <summary>
        /// Only the message keyed "wave" acts on its timer: past 1000 ms the timer resets and its
        /// visibility toggles, so it blinks roughly once a second.
        /// </summary>
        public void UpdateTimer(string refName, int amount)
        {
            Message tmp = mMessages[refName];
            tmp.timer += amount;
            mMessages[refName] = tmp;
            if (refName == "wave")
            {
                if (tmp.timer > 1000)
                {
                    tmp.timer = 0;
                    // Stored before FlipBool, which reads and rewrites the dictionary entry;
                    // storing tmp afterwards would restore the old drawBool.
                    mMessages[refName] = tmp;
                    FlipBool("wave");
                }
            }
        }

        public void Reset()
        {
            mMessages.Clear(); // remove all key/value pairs from that dictionary
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Nothing is drawn while the first player's ship is dead.
            if (!MasterPoolManager.mSelf.PlayerList[0].PlayerShip.IsDead)
            {
                foreach (KeyValuePair<string, Message> kv in mMessages)
                {
                    Message tmp = kv.Value;

                    if (tmp.drawBool)
                    {
                        spriteBatch.DrawString(tmp.mFont, tmp.mMessage, tmp.mPos, tmp.mColor, 0, tmp.mOrigin, tmp.mScale, SpriteEffects.None, 0);
                    }
                }
            }
        }

        public void Update(GameTime gameTime)
        {
            // Loops over a snapshot because the loop changes the dictionary it would otherwise be
            // enumerating.
            List<KeyValuePair<string, Message>> messageList = mMessages.ToList();
            foreach (KeyValuePair<string, Message> kv in messageList)
            {
                DecrementLife(kv.Key, gameTime.ElapsedGameTime.Milliseconds);
                UpdateTimer(kv.Key, gameTime.ElapsedGameTime.Milliseconds);

                // Reads the message back after DecrementLife, so it goes in the frame its lifespan
                // drops below zero.
                Message tmp = mMessages[kv.Key];

                // The test is below zero, so a message whose lifespan reaches exactly zero lasts
                // one more frame.
                if (tmp.lifespan < 0 && !tmp.infinite)
                {
                    RemoveMessage(kv.Key);
                }
            }
        }
    }
}
