/*
 * xUnit tests for the fluent filter, each checked against four fixed people: chaining with And and
 * Or, what every operator selects, comparisons on a nullable property, the JSON shape ToJson
 * writes, loading saved and hand-written JSON, rebuilding with Limpar and Adicionar, and the
 * inputs it rejects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentFilter;
using FluentFilter.Factories;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FluentFilter.Tests;

public enum Status
{
    Active,
    Inactive
}

public class Person
{
    public string? Name { get; set; }
    public int Age { get; set; }
    public int? Score { get; set; }
    public Status Status { get; set; }
    public DateTime Born { get; set; }
}

public class FilterTests
{
    /// <summary>
    /// Expected strings follow this list's order because Where keeps source order; Bruno's null
    /// Score drives the IsNull and nullable cases.
    /// </summary>
    private static readonly List<Person> People = new List<Person>
    {
        new Person { Name = "Ana", Age = 34, Score = 9, Status = Status.Active, Born = new DateTime(1990, 5, 1) },
        new Person { Name = "Bruno", Age = 17, Score = null, Status = Status.Inactive, Born = new DateTime(2007, 3, 10) },
        new Person { Name = "Carla", Age = 52, Score = 4, Status = Status.Active, Born = new DateTime(1972, 11, 20) },
        new Person { Name = "Diego", Age = 25, Score = 9, Status = Status.Inactive, Born = new DateTime(2000, 1, 15) },
    };

    /// <summary>
    /// Compiles the filter and joins the matching names with commas, giving an empty string when
    /// nothing matches.
    /// </summary>
    private static string Names(Filter<Person> filter) =>
        string.Join(",", People.Where(filter.ToExpression().Compile()).Select(p => p.Name));

    /// <summary>
    /// Builds a condition by property name instead of a lambda, so tests can pass raw values such
    /// as "inactive", 0 or 34L.
    /// </summary>
    private static FilterCondition Condition(string property, ConditionalOperatorEnum op, object? value) =>
        new FilterCondition { Property = property, Operator = op, Value = value };

    [Fact]
    public void ComposesFiltersAndAppliesThem()
    {
        var filter = Filter<Person>.Add(p => p.Age, ConditionalOperatorEnum.GreaterThanOrEquals, 18)
            .And(p => p.Status, ConditionalOperatorEnum.Equals, Status.Active)
            .And<object>(p => p.Name!, ConditionalOperatorEnum.Different, "Carla");

        // The three conditions chained with And sit side by side in one group rather than as
        // nested pairs.
        var root = Assert.IsType<FilterGroup>(filter.RootNode);
        Assert.Equal(3, root.Filters.Count);
        // Carla is Active but excluded by name, and Diego is Inactive, leaving only Ana.
        Assert.Equal("Ana", Names(filter));

        // The return value is ignored, yet the next assertion changes, so Or alters the filter in
        // place.
        filter.Or(Filter<Person>.Add(p => p.Name, ConditionalOperatorEnum.Equals, "Bruno"));
        Assert.Equal("Ana,Bruno", Names(filter));

        var nested = Filter<Person>.Add(p => p.Age, ConditionalOperatorEnum.LessThan, 30)
            .Or(p => p.Name, ConditionalOperatorEnum.StartsWith, "C")
            .And(Filter<Person>.Add(p => p.Status, ConditionalOperatorEnum.Equals, Status.Inactive));
        // Age under 30 or a name starting with C gives Bruno, Carla and Diego; requiring Inactive
        // then drops Carla.
        Assert.Equal("Bruno,Diego", Names(nested));
    }

    /// <summary>
    /// The cases also cover value conversion: Between takes object[] or int[], 34L matches the int
    /// Age, and a Status matches by name in any case or by its number, 0 being Active.
    /// </summary>
    [Theory]
    [InlineData(ConditionalOperatorEnum.Equals, "Age", 34, "Ana")]
    [InlineData(ConditionalOperatorEnum.Different, "Age", 34, "Bruno,Carla,Diego")]
    [InlineData(ConditionalOperatorEnum.GreaterThan, "Age", 34, "Carla")]
    [InlineData(ConditionalOperatorEnum.LessThan, "Age", 25, "Bruno")]
    [InlineData(ConditionalOperatorEnum.GreaterThanOrEquals, "Age", 34, "Ana,Carla")]
    [InlineData(ConditionalOperatorEnum.LessThanOrEquals, "Age", 25, "Bruno,Diego")]
    [InlineData(ConditionalOperatorEnum.Contains, "Name", "r", "Bruno,Carla")]
    [InlineData(ConditionalOperatorEnum.StartsWith, "Name", "D", "Diego")]
    [InlineData(ConditionalOperatorEnum.EndsWith, "Name", "a", "Ana,Carla")]
    [InlineData(ConditionalOperatorEnum.Between, "Age", new object[] { 25, 34 }, "Ana,Diego")]
    [InlineData(ConditionalOperatorEnum.Between, "Age", new[] { 25, 34 }, "Ana,Diego")]
    [InlineData(ConditionalOperatorEnum.IsNull, "Score", null, "Bruno")]
    [InlineData(ConditionalOperatorEnum.IsNotNull, "Score", null, "Ana,Carla,Diego")]
    [InlineData(ConditionalOperatorEnum.Equals, "Age", 34L, "Ana")]
    [InlineData(ConditionalOperatorEnum.Equals, "Status", "inactive", "Bruno,Diego")]
    [InlineData(ConditionalOperatorEnum.Equals, "Status", 0, "Ana,Carla")]
    public void EachOperatorSelectsTheRightItems(ConditionalOperatorEnum op, string property, object? value, string expected)
    {
        Assert.Equal(expected, Names(new Filter<Person>(Condition(property, op, value))));
    }

    [Fact]
    public void NullablePropertyComparesLikeCSharp()
    {
        string On(ConditionalOperatorEnum op, object? value) =>
            Names(new Filter<Person>(Condition("Score", op, value)));

        // 9 matches Ana and Diego; Equals null selects only Bruno, whose Score is null.
        Assert.Equal("Ana,Diego", On(ConditionalOperatorEnum.Equals, 9));
        Assert.Equal("Bruno", On(ConditionalOperatorEnum.Equals, null));
        // As with C# lifted operators, null counts as different from 9 but is not greater than 4.
        Assert.Equal("Bruno,Carla", On(ConditionalOperatorEnum.Different, 9));
        Assert.Equal("Ana,Diego", On(ConditionalOperatorEnum.GreaterThan, 4));
        // Between is inclusive at both ends: Carla has 4, Ana and Diego have 9, Bruno's null is
        // left out.
        Assert.Equal("Ana,Carla,Diego", On(ConditionalOperatorEnum.Between, new object[] { 4, 9 }));
    }

    [Fact]
    public void ToJsonWritesGroupsAndConditions()
    {
        var json = Filter<Person>.Add(p => p.Status, ConditionalOperatorEnum.Equals, Status.Inactive)
            .Or(p => p.Age, ConditionalOperatorEnum.Between, new object[] { 18, 30 })
            .ToJson();

        // The enum is written by name, Between as a two-element array, and the group as
        // LogicalOperator plus Filters.
        var expected = JObject.Parse(@"{
            ""LogicalOperator"": ""Or"",
            ""Filters"": [
                { ""Property"": ""Status"", ""Operator"": ""Equals"", ""Value"": ""Inactive"" },
                { ""Property"": ""Age"", ""Operator"": ""Between"", ""Value"": [18, 30] }
            ]
        }");
        // DeepEquals compares structure, not whitespace; the actual JSON is the failure message.
        Assert.True(JToken.DeepEquals(expected, JObject.Parse(json)), json);
    }

    [Fact]
    public void FromJsonLoadsSavedAndHandWrittenFilters()
    {
        var saved = Filter<Person>.Add(p => p.Age, ConditionalOperatorEnum.Between, new object[] { 18, 40 })
            .And(p => p.Status, ConditionalOperatorEnum.Equals, Status.Active)
            .Or(p => p.Born, ConditionalOperatorEnum.GreaterThan, new DateTime(2005, 1, 1));
        // Age 18 to 40 and Active gives Ana; born after 2005 adds Bruno; Carla is too old and
        // Diego is Inactive and born in 2000.
        Assert.Equal("Ana,Bruno", Names(FilterDeserializer.FromJson<Person>(saved.ToJson())));

        // Dates given as ISO strings are converted to DateTime; Born in range gives Ana and Diego,
        // and Inactive keeps Diego.
        var handWritten = @"{
            ""LogicalOperator"": ""And"",
            ""Filters"": [
                { ""Property"": ""Born"", ""Operator"": ""Between"", ""Value"": [""1980-01-01T00:00:00"", ""2001-01-01T00:00:00""] },
                { ""Property"": ""Status"", ""Operator"": ""Equals"", ""Value"": ""Inactive"" }
            ]
        }";
        Assert.Equal("Diego", Names(FilterDeserializer.FromJson<Person>(handWritten)));
    }

    [Fact]
    public void NullRootSurvivesSavingAndLoading()
    {
        // A filter whose root is null saves and loads back with a null root.
        var loaded = FilterDeserializer.FromJson<Person>(new Filter<Person>(null!).ToJson());
        Assert.Null(loaded.RootNode);

        // Adicionar on a rootless filter makes that condition the whole filter.
        loaded.Adicionar(Condition("Name", ConditionalOperatorEnum.Equals, "Carla"));
        Assert.Equal("Carla", Names(loaded));
    }

    [Fact]
    public void LimparAndAdicionarRebuildTheFilter()
    {
        var filter = Filter<Person>.Add(p => p.Age, ConditionalOperatorEnum.GreaterThan, 0);
        // Limpar removes the root, leaving an empty filter to rebuild.
        filter.Limpar();

        var first = Condition("Status", ConditionalOperatorEnum.Equals, Status.Active);
        filter.Adicionar(first);
        // The first added node becomes the root itself, not wrapped in a group.
        Assert.Same(first, filter.RootNode);

        filter.Adicionar(Condition("Age", ConditionalOperatorEnum.LessThan, 40));
        // Active and under 40 excludes Carla at 52, so the second condition was joined with And.
        Assert.Equal("Ana", Names(filter));

        filter.Adicionar(new FilterNode[]
        {
            Condition("Name", ConditionalOperatorEnum.Equals, "Bruno"),
            Condition("Name", ConditionalOperatorEnum.Equals, "Diego")
        }, LogicalOperatorEnum.Or);
        // After this call Ana, who met the earlier conditions, no longer matches; only Bruno and
        // Diego do.
        Assert.Equal("Bruno,Diego", Names(filter));
    }

    [Fact]
    public void RejectsWhatItCannotBuild()
    {
        // The selector must be a plain property access; an arithmetic expression fails as soon as
        // it is added.
        Assert.Throws<ArgumentException>(() => Filter<Person>.Add(p => p.Age + 1, ConditionalOperatorEnum.Equals, 1));

        var between = Filter<Person>.Add(p => p.Age, ConditionalOperatorEnum.Between, new object[] { 1, 2, 3 });
        // A three-value Between is accepted when built and fails only when the expression is made.
        Assert.Throws<ArgumentException>(() => between.ToExpression());

        var cleared = Filter<Person>.Add(p => p.Age, ConditionalOperatorEnum.GreaterThan, 0);
        cleared.Limpar();
        // A cleared filter throws here instead of matching everything.
        Assert.Throws<ArgumentException>(() => cleared.ToExpression());

        // JSON with neither group nor condition fields fails to load.
        Assert.Throws<JsonSerializationException>(() => FilterDeserializer.FromJson<Person>(@"{ ""Name"": ""Ana"" }"));
    }
}
