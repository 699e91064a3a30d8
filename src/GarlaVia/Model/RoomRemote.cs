/*
 * Join row that links a room handle to a remote handle for a user. It declares no primary key
 * column.
 */
using SQLite;
using Newtonsoft.Json;

namespace GarlaVia.Model
{
    [Table("rooms_remotes")]
    public class RoomRemote
	{
		[Column("user_id")]
		public int? UserId { get; set; }

		[Column("room_handle")]
		public string RoomHandle { get; set; }

		[Column("remote_handle")]
		public string RemoteHandle { get; set; }
	}
}
