/*
 * Tests the data layer: constant, calculated, cached and versioned datums, where an entity stores
 * its datums and components, a JSON round trip of an entity, and RegeneratedInt's interval
 * arithmetic. Hero carries an Inventory component. Unbuildable's constructor always throws, so
 * Deserialize's handling of a failed construction can be checked.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using Taldavex.Data;
using Xunit;

namespace Taldavex.Tests
{
	class Inventory : DataComponent
	{
		public Inventory(IDictionary<string, object> data) : base(data) { }

		public Datum<int> Coins { get { return GetOrCreateCachedDatum(1, "Coins", () => 0); } }
	}

	class Hero : DataEntity
	{
		public Hero(string entityId, IDictionary<string, object> data = null) : base(entityId, data) { }

		/// <summary>
		/// The stored component is an Inventory found at Private, then Items, then Bag in the
		/// entity's dictionary, as the test below reads it.
		/// </summary>
		public Inventory Bag { get { return (Inventory)GetComponent("Items", "Bag", data => new Inventory(data)).Get(); } }
	}

	class Unbuildable : DataEntity
	{
		public Unbuildable(string entityId, IDictionary<string, object> data) : base(entityId, data)
		{
			// Always throws, so every construction fails.
			throw new InvalidOperationException();
		}
	}

	public class DataTests
	{
		[Fact]
		public void Datums()
		{
			Assert.Throws<NotImplementedException>(() => new ConstantDatum<int>(5).Set(6));
			Assert.Equal(int.MaxValue, Constants.IntMax.Get());
			Assert.Equal(0, Constants.IntZero.Get());
			Assert.Equal("", Constants.EmptyString.Get());

			var store = 1;
			var calculated = new CalculatedDatum<int>(() => store, v => store = v);
			// calculated is the dependency, so the cached value is recomputed only when calculated
			// is set.
			var cached = new CachedDatum<int>(() => store * 10, null, calculated);
			var changes = new List<int>();
			cached.OnChanged += (oldValue, newValue) => changes.Add(newValue);

			Assert.Equal(10, cached.Get());
			// store changes without going through calculated, so the cached 10 stays.
			store = 2;
			Assert.Equal(10, cached.Get());
			// Setting through calculated writes store = 3 and invalidates the cache: 3 * 10 = 30.
			calculated.Set(3);
			Assert.Equal(30, cached.Get());
			// The first computation counts as a change, so both values reach the handler.
			Assert.Equal(new[] { 10, 30 }, changes);
			// A null result is kept and returned like any other value.
			Assert.Null(new CachedDatum<IComparable>(() => null).Get());

			var container = new Dictionary<string, object>();
			var versioned = new VersionedDatum<string>(2, "Name", () => "none", container);
			Assert.Equal("none", versioned.Get());
			versioned.Set("Ada");
			// Version 2 is kept in its own group under the key "v2".
			Assert.Equal("Ada", ((IDictionary<string, object>)container["v2"])["Name"]);
		}

		[Fact]
		public void VersionedDatumReadsDecodedJsonTypes()
		{
			// Decoding gives a long 7, a double 0.5 and a dictionary of objects; the datums below
			// must hand them back as int, float and Dictionary<string, string>.
			var container = (Dictionary<string, object>)Json.Deserialize("{\"v1\":{\"Count\":7,\"Ratio\":0.5,\"Names\":{\"a\":\"b\"}}}");

			Assert.Equal(7, new VersionedDatum<int>(1, "Count", () => 0, container).Get());
			Assert.Equal(0.5f, new VersionedDatum<float>(1, "Ratio", () => 0f, container).Get());
			Assert.Equal("b", new VersionedDatum<Dictionary<string, string>>(1, "Names", () => null, container).Get()["a"]);
		}

		[Fact]
		public void EntityKeepsDatumsAndComponentsInGroups()
		{
			var hero = new Hero("hero-1");
			hero.Version.Set(3);
			hero.Bag.Coins.Set(5);

			Assert.Equal("hero-1", hero["EntityId"]);
			// The version is stored as a long, so 3L is compared, not 3.
			Assert.Equal(3L, hero["Version"]);
			var items = (IDictionary<string, object>)((IDictionary<string, object>)hero["Private"])["Items"];
			Assert.Equal(5, ((IDictionary<string, object>)((Inventory)items["Bag"])["v1"])["Coins"]);

			// The copy takes its id from the argument, so it is "hero-2". The version and the
			// bag's coins survive the trip through JSON text.
			var copy = DataEntity.Deserialize<Hero>("hero-2", (Dictionary<string, object>)Json.Deserialize(Json.Serialize(hero)));
			Assert.Equal("hero-2", copy.EntityId.Get());
			Assert.Equal(3L, copy.Version.Get());
			Assert.Equal(5, copy.Bag.Coins.Get());

			// A failed construction gives null rather than an exception.
			Assert.Null(DataEntity.Deserialize<Unbuildable>("broken", null));
		}

		[Fact]
		public void RegeneratedIntGainsWholeIntervalsUpToTheCap()
		{
			long last = 0;
			var value = 0;
			var regens = new List<int>();
			// The arguments are an interval of 100, a gain of 2 per interval, a cap of 7, the time
			// of the last gain and the value.
			var regen = new RegeneratedInt(new ConstantDatum<long>(100), new ConstantDatum<int>(2), new ConstantDatum<int>(7),
				new CalculatedDatum<long>(() => last, v => last = v), new CalculatedDatum<int>(() => value, v => value = v));
			regen.OnRegen += regens.Add;

			// 50 is less than one interval, so nothing is gained and last stays 0.
			regen.Update(50);
			Assert.Equal(0, value);
			// From 0 to 250 is two whole intervals, so 2 * 2 = 4 is gained; last moves to 200,
			// keeping the 50 left over.
			regen.Update(250);
			Assert.Equal(4, value);
			Assert.Equal(200, last);
			// From 200 to 550 holds three intervals, worth 6, but the cap allows only 3 more; at
			// the cap last moves to 550.
			regen.Update(550);
			Assert.Equal(7, value);
			Assert.Equal(550, last);
			// At the cap nothing is gained, but the time still moves to 900.
			regen.Update(900);
			Assert.Equal(7, value);
			Assert.Equal(900, last);
			Assert.Equal(new[] { 4, 3 }, regens);
		}
	}
}
