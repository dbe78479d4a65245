/*
 * Builds a filter over four sample people, applies it by compiling its expression into a delegate
 * for LINQ, prints the matches, then writes the filter to JSON, loads that JSON back with
 * FilterDeserializer and applies the loaded copy, so both match lists can be compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentFilter;
using FluentFilter.Factories;

var people = new List<Person>
{
    new Person("Ana", 34, "Lisboa"),
    new Person("Bruno", 17, "Porto"),
    new Person("Carla", 52, "Porto"),
    new Person("Diego", 25, "Braga"),
};

var filter = Filter<Person>.Add(p => p.Age, ConditionalOperatorEnum.Between, new object[] { 18, 40 })
    .And(p => p.City, ConditionalOperatorEnum.StartsWith, "L")
    .Or(p => p.Name, ConditionalOperatorEnum.Equals, "Carla");

// ToExpression yields an expression tree; Compile turns it into a Func that Where can call on
// in-memory objects.
Print("Matches:", people.Where(filter.ToExpression().Compile()));

var json = filter.ToJson();
Console.WriteLine(json);

var loaded = FilterDeserializer.FromJson<Person>(json);
Print("Matches after loading:", people.Where(loaded.ToExpression().Compile()));

static void Print(string title, IEnumerable<Person> matches)
{
    Console.WriteLine(title);
    foreach (var person in matches)
        Console.WriteLine($"  {person.Name}, {person.Age}, {person.City}");
}

record Person(string Name, int Age, string City);
