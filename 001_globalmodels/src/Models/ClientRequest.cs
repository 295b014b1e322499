/*
 * Defines the request body that ClientService serializes and posts: a target connection name,
 * session and browser items, and a list of petitions. Each petition is a bag of named items plus
 * table, type, condition and filters, and the request and every petition get a fresh GUID token
 * when created.
 */
using System;
using System.Collections.Generic;

namespace global.models.Models
{
    public class ClientRequest
    {
        /// <summary>
        /// The batch query helper replaces each petition's token with its queryName, but leaves
        /// this request token as generated.
        /// </summary>
        public string token = Guid.NewGuid().ToString();
        public string connectTo = "SRVSQL";
        public string connectToLogin = "S";
        public List<Petition.ItemPetition> sessions = new List<Petition.ItemPetition>();
        public List<Petition.ItemPetition> browser = new List<Petition.ItemPetition>();
        public List<Petition> petitions = new List<Petition>();

        public void add_session(Petition.ItemPetition _item)
        {
            if (sessions != null) sessions.Add(_item);
        }


        /// <summary>
        /// An empty name is ignored; otherwise the value is stored as a session item of type
        /// "value".
        /// </summary>
        public void add_session(string _name = "", object _value = null)
        {
            if (_name.Length > 0)
            {
                add_session(new Petition.ItemPetition
                {
                    name = _name,
                    value = _value,
                    type = "value"
                });
            }
        }


        public class Petition
        {
            public string token = Guid.NewGuid().ToString();
            public string table = "";
            public int type = 0;
            public string condition = "";

            public List<ItemPetition> items = new List<ItemPetition>();
            public List<GridConfig.ItemGridConfig> filters = new List<GridConfig.ItemGridConfig>();


            /// <summary>
            /// An empty name is ignored. An explicit null _action is stored as null, replacing the
            /// ItemAction that ItemPetition would otherwise create; ClientService uses this
            /// overload for the "script" item.
            /// </summary>
            public void add_item(string _name = "", object _value = null, string _type = "value", ItemAction _action = null)
            {
                if (_name.Length > 0)
                {
                    items.Add(new ItemPetition
                    {
                        name = _name,
                        value = _value,
                        type = _type,
                        action = _action
                    });
                }
            }

            public void add_item(ItemPetition _item)
            {
                if (items != null) items.Add(_item);
            }

            /// <summary>
            /// Each key becomes an item name with its value, keeping ItemPetition's defaults of
            /// type "value" and a new ItemAction; items are appended in the dictionary's
            /// enumeration order.
            /// </summary>
            public void add_item(Dictionary<string, object> _items)
            {
                if (items != null)
                {
                    foreach (KeyValuePair<string, object> item in _items)
                    {
                        items.Add(new ItemPetition
                        {
                            name = item.Key,
                            value = item.Value
                        });
                    }
                }
            }

            /// <summary>
            /// The given ItemPetition instances are appended as they are, so later changes to them
            /// show up in this petition.
            /// </summary>
            public void add_item(List<ItemPetition> _items)
            {
                if (items != null)
                {
                    foreach (ItemPetition item in _items)
                    {
                        items.Add(item);
                    }
                }
            }


            /// <summary>
            /// One named value sent to the service; value defaults to an empty string, not null.
            /// </summary>
            public class ItemPetition
            {
                public string name = "";
                public object value = "";
                public string type = "value";
                public ItemAction action = new ItemAction();
            }

            public class GridConfig
            {
                public List<ItemGridConfig> items = new List<ItemGridConfig>();
                public List<ItemGridConfig> filters = new List<ItemGridConfig>();
                public List<ItemGridConfig> sorters = new List<ItemGridConfig>();

                public class ItemGridConfig
                {
                    public string name = "";
                    public object value = "";
                    public string type = "value";
                }
            }

            public class ItemAction
            {
                public string name = "";
                public List<ItemPetition> args = new List<ItemPetition>();
            }
        }

    }
}
